/*
 * Shows one friendly school in the inspector and lets the player praise it, denounce it, open its
 * trade shop, or step to the previous or next school on the map. SetData looks the school up in
 * OtherForcesModule.friendlySchoolDic by the force's Id, stores it in the instance field, rewires
 * the three action buttons and switches between the open and closed layouts. Praise and Denounce
 * both read that stored instance, so they depend on SetData having run first. Both first call
 * ModifypraiseCoolDown(0.3f) on the shared cool-down. They then pick a reply and a relation change
 * from the relation rank and the cool-down band. The previous/next handlers rebuild a filtered
 * school list on each click and do not call SetData themselves; they select and focus the chosen
 * school's site on the map.
 */
using System.Collections.Generic;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using static FrameworkNs.Framework;
using static Zennerix.ObjectTable;
using FrameworkNs;

namespace ProjectSchoolNs.OtherForcesNs
{
    public class FriendlySchoolInspector : OtherForceInspector
    {
        /// <summary>
        /// School currently shown. SetData assigns it, and every button handler reads it, so the
        /// handlers need SetData to have run.
        /// </summary>
        public FriendlySchoolInstance instance;
        public TextMeshProUGUI influence;
        public TextMeshProUGUI studentCount;
        public CommonButton tradableRescources;
        public CommonButton praise;
        public CommonButton denounce;
        public GameObject ButtonGroup;
        [FormerlySerializedAs("text")]
        public CommonCommunicateText TalkShower;
        public GameObject infoGroup;
        public GameObject closedBanner;

        [SerializeField]
        private Button lastCharacter;

        [SerializeField]
        private Button nextCharacter;

        /// <summary>
        /// Scratch list shared by both switch handlers. It is cleared and refilled on every click,
        /// so it always mirrors the module's current list, holding only schools that have a site
        /// and are recognized.
        /// </summary>
        private List<FriendlySchoolInstance> schoolList = new List<FriendlySchoolInstance>();

        protected override void Awake()
        {
            // The base Awake runs before the switch buttons are wired. These listeners are added
            // once here, unlike the action buttons, which SetData rewires on every call.
            base.Awake();

            // 设置角色切换按钮事件
            if (lastCharacter)
            {
                // The null checks make both switch buttons optional; a missing one is simply left
                // unwired.
                lastCharacter.onClick.AddListener(ChangeLastCharacter);
            }
            if (nextCharacter)
            {
                nextCharacter.onClick.AddListener(ChangeNextCharacter);
            }
        }
        public override void SetData(OtherForces force)
        {
            base.SetData(force);
            // The dictionary indexer throws KeyNotFoundException when force.Id has no
            // friendly-school entry. This local shadows the field until the next line copies it
            // across.
            var instance = Module<OtherForcesModule>.Instance.friendlySchoolDic[force.Id];
            this.instance = instance;
            // Mathf.RoundToInt rounds halves to the even integer, so a score of 12.5 shows as 12
            // and 13.5 as 14.
            influence.text = Mathf.RoundToInt(instance.Score).ToString();
            studentCount.text = Mathf.RoundToInt(instance.studentCount).ToString();

            // SetData runs again for each school shown. Clearing first keeps each button at one
            // handler; otherwise every call would stack another handler and one click would act
            // several times. RemoveAllListeners clears only listeners added from code, not ones
            // set in the Inspector.
            tradableRescources.button.onClick.RemoveAllListeners();
            tradableRescources.button.onClick.AddListener(OpenTradableRescourcesWindow);

            praise.button.onClick.RemoveAllListeners();
            praise.button.onClick.AddListener(Praise);

            denounce.button.onClick.RemoveAllListeners();
            denounce.button.onClick.AddListener(Denounce);

            // Hides any reply left from the previous school or earlier clicks until the next
            // praise or denounce.
            TalkShower.gameObject.SetActive(false);

            // A destroyed school gets a faint grey background and its icon, buttons and info are
            // hidden behind the closed banner.
            if (instance.isDestory)
            {
                BG.color = new Color(0.7f, 0.7f, 0.7f, 0.1f);
                ownerIcon.gameObject.SetActive(false);
                ButtonGroup.gameObject.SetActive(false);
                infoGroup.gameObject.SetActive(false);
                closedBanner.gameObject.SetActive(true);
            }
            else
            {
                // Every element is set back explicitly, because the same inspector can show an
                // open school right after a closed one.
                BG.color = Color.white;
                ownerIcon.gameObject.SetActive(true);
                ButtonGroup.gameObject.SetActive(true);
                infoGroup.gameObject.SetActive(true);
                closedBanner.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 切换前一位角色
        /// </summary>
        private void ChangeLastCharacter()
        {
            // Rebuilt here rather than cached, so schools that gained a site or were recognized
            // since the last click are included.
            schoolList.Clear();
            foreach (var school in Module<OtherForcesModule>.Instance.friendlySchoolList)
            {
                if (school.site!=null && school.recognized) // 只包含有地点且已被识别的学校
                {
                    schoolList.Add(school);
                }
            }

            // With no eligible school there is nothing to switch to, and the index math below
            // would be meaningless.
            if (schoolList.Count == 0) return;

            // IndexOf returns -1 when the shown school is not in the filtered list. Example: with
            // 3 schools, -1 becomes -2 and wraps to 2, the last one; from index 0, -1 also wraps
            // to 2.
            int index = schoolList.IndexOf(instance);
            index--;
            if (index < 0)
            {
                index = schoolList.Count - 1;
            }
            
            // Selection and focus run inside this scope, which is disposed as soon as the block
            // ends, even if either call throws.
            using (new ObjectInspectorLockFocusScope())
            {
                var school = schoolList[index];
                if (school.site != null)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(school.site);
                    school.site.Focus();
                }
            }
        }

        /// <summary>
        /// 切换后一位角色
        /// </summary>
        private void ChangeNextCharacter()
        {
            schoolList.Clear();
            foreach (var school in Module<OtherForcesModule>.Instance.friendlySchoolList)
            {
                if (school.site!=null && school.recognized) // 只包含有地点且已被识别的学校
                {
                    schoolList.Add(school);
                }
            }

            if (schoolList.Count == 0) return;

            // Example with 3 schools: index 2 becomes 3 and wraps to 0. If the shown school is not
            // in the list, -1 becomes 0, the first school.
            int index = schoolList.IndexOf(instance);
            index++;
            if (index >= schoolList.Count)
            {
                index = 0;
            }
            
            using (new ObjectInspectorLockFocusScope())
            {
                var school = schoolList[index];
                if (school.site != null)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(school.site);
                    school.site.Focus();
                }
            }
        }
        private void Praise()
        {
            // This call happens before the checks, so the bands below read the cool-down after
            // this praise's change.
            instance.config.ModifypraiseCoolDown(0.3f);

            // Each rank tests the same bands, from highest to lowest. At 1 or more the relation
            // change is 0. At 0.6 or more it is smaller, and at 0.3 or more it is largest. Below
            // 0.3 no branch matches, so this call sets no text and changes no relation. A rank not
            // listed here falls through the same way.
            switch (instance.config.relationRank)
            {
                case OtherForcesRelationRank.breakOff:
                    if (instance.config.praiseCoolDown.value >= 1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多赞美其他校长_关系极差","你烦不烦！"));
                        instance.config.ModifyRelation(0);
                    }
                    else if (instance.config.praiseCoolDown.value >= 0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次赞美其他校长_关系极差","好了，有点让人厌烦了。"));
                        instance.config.ModifyRelation(0.01f);
                    }
                    else if (instance.config.praiseCoolDown.value >= 0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("赞美其他校长_关系极差","你的赞美很无力。"));
                        instance.config.ModifyRelation(0.02f);
                    }
                    break;
                // Gains are twice the break-off amounts: 0.04, then 0.02, then 0.
                case OtherForcesRelationRank.discontented:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多赞美其他校长_关系不好","你有点烦了！[PresidentCall]。"));
                        instance.config.ModifyRelation(0f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次赞美其他校长_关系不好","行了行了,奉承的话到此为止了吧"));
                        instance.config.ModifyRelation(0.02f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("赞美其他校长_关系不好","你的好意我心领了，不过我不怎么喜欢你们学校的做派"));
                        instance.config.ModifyRelation(0.04f);
                    }
                    break;
                // Example: a general-rank school read at 0.7 takes the middle branch and gains
                // 0.03.
                case OtherForcesRelationRank.general:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多赞美其他校长_关系普通","行了行了,奉承的话到此为止了吧"));
                        instance.config.ModifyRelation(0);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次赞美其他校长_关系普通","谢谢，怪不好意思的..."));
                        instance.config.ModifyRelation(0.03f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("赞美其他校长_关系普通","由衷感谢您的赞美"));
                        instance.config.ModifyRelation(0.06f);
                    }
                    break;
                case OtherForcesRelationRank.friendly:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多赞美其他校长_关系较好","我知道了，谢谢赞美"));
                        instance.config.ModifyRelation(0);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次赞美其他校长_关系较好","谢谢！"));
                        instance.config.ModifyRelation(0.04f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("赞美其他校长_关系较好","让我们一起把教育事业干好吧！"));
                        instance.config.ModifyRelation(0.08f);
                    }
                    break;
                // Cooperative partners gain the most from praise: 0.1 in the lowest band and 0.06
                // in the middle one.
                case OtherForcesRelationRank.cooperativePartner:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多赞美其他校长_关系很好","让我们一起努力吧！"));
                        instance.config.ModifyRelation(0);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次赞美其他校长_关系很好","你们学校也很棒哦！"));
                        instance.config.ModifyRelation(0.06f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("赞美其他校长_关系很好","由衷感谢您的赞美"));
                        instance.config.ModifyRelation(0.1f);
                    }
                    break;
            }
            // Shown after every call, whichever branch ran, so the reply box is visible even when
            // no band matched.
            TalkShower.gameObject.SetActive(true);
        }
        private void Denounce()
        {
            // Denounce raises the same praiseCoolDown counter as Praise, so praising and then
            // denouncing pushes one shared value into the higher bands.
            instance.config.ModifypraiseCoolDown(0.3f);
            // Mirrors Praise with negative changes that grow with the rank: break-off loses 0.02
            // at most, and a cooperative partner loses 0.12. The highest band again changes
            // nothing, since -0f equals 0.
            switch (instance.config.relationRank)
            {
                case OtherForcesRelationRank.breakOff:
                    if (instance.config.praiseCoolDown.value >= 1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系极差","..."));
                        instance.config.ModifyRelation(0);
                    }
                    else if (instance.config.praiseCoolDown.value >= 0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系极差","..."));
                        instance.config.ModifyRelation(-0.01f);
                    }
                    else if (instance.config.praiseCoolDown.value >= 0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系极差","..."));
                        instance.config.ModifyRelation(-0.02f);
                    }
                    break;
                case OtherForcesRelationRank.discontented:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多谴责其他校长_关系不好","我不想听"));
                        instance.config.ModifyRelation(-0f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次谴责其他校长_关系不好","我对你无话可说"));
                        instance.config.ModifyRelation(-0.02f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系不好","你的谴责毫无意义"));
                        instance.config.ModifyRelation(-0.04f);
                    }
                    break;
                case OtherForcesRelationRank.general:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多谴责其他校长_关系普通","够了！"));
                        instance.config.ModifyRelation(-0f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次谴责其他校长_关系普通","在这之前先管好你自己的学生吧"));
                        instance.config.ModifyRelation(-0.03f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系普通","你的谴责毫无意义"));
                        instance.config.ModifyRelation(-0.06f);
                    }
                    break;
                case OtherForcesRelationRank.friendly:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多谴责其他校长_关系较好","够了！我开始不耐烦了。"));
                        instance.config.ModifyRelation(-0f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次谴责其他校长_关系较好","我会用学园排行回答你的"));
                        instance.config.ModifyRelation(-0.04f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系较好","你在破坏我们的友谊！"));
                        instance.config.ModifyRelation(-0.08f);
                    }
                    break;
                // Example: a partner read at 0.4 takes the lowest band and drops by 0.12, which is
                // more than any praise gains back in one click.
                case OtherForcesRelationRank.cooperativePartner:
                    if (instance.config.praiseCoolDown.value>=1f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("过多谴责其他校长_关系很好","好的好的我知道了！"));
                        instance.config.ModifyRelation(-0f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.6f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("多次谴责其他校长_关系很好","你在开玩笑对吧？"));
                        instance.config.ModifyRelation(-0.1f);
                    }
                    else if (instance.config.praiseCoolDown.value>=0.3f)
                    {
                        TalkShower.SetData(I18nMgr.GetText("谴责其他校长_关系很好","什么？你这么说我们真的很受打击"));
                        instance.config.ModifyRelation(-0.12f);
                    }
                    break;
            }
            TalkShower.gameObject.SetActive(true);
        }

        void OpenTradableRescourcesWindow()
        {
            // Fetches the OtherSchoolShopPanel instance on the top UI layer and pushes it as a UI
            // state. It then hands it the school currently shown.
            var window = GetUIDataInstanceComponment<OtherSchoolShopPanel>("OtherSchoolShopPanel", UILayer.TopUI);
            UI_Main.Instance.PushState(window);
            window.SetData(instance);
        }
    }
}
