/*
 * Fills the club detail panel from a nullable context, which is ignored when it has no value. The
 * basic info is always shown. After that the panel shows either a lock message, when the club is
 * not built or not unlocked, or the full detail. The detail covers level text, icon and progress,
 * one row per level plus an extra first row for unlock rewards, and the match spot groups. One
 * frame later the match scroll view is focused on the group that has a school element.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.School.Subject;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.UINs
{
    public class ClubDetailUIWidget: DataUIBase<ClubDetailUIContext?>
    {
        [SerializeField] private TextMeshProUGUI clubName;
        [SerializeField] private TextMeshProUGUI clubDescribe;
        [SerializeField] private Image clubIcon;
        
        [SerializeField] private Image clubIconBg;
        [SerializeField] private Image clubIconBgLine;
        [SerializeField] private GameObject levelGroupGo;
        [SerializeField] private Image levelIconImg;
        [SerializeField] private TMP_Text levelTxt;
        [SerializeField] private Image levelProgressImg;
        [SerializeField] private GameObject contentGo;
        [SerializeField] private GameObject lockGo;
        [SerializeField] private TextMeshProUGUI lockTxt;
        [SerializeField] private Transform clubLevelElementRoot;
        [SerializeField] private Transform clubMatchRoot;
        [SerializeField] private ScrollRect clubMatchScrollRect;
        [SerializeField] private ClubLevelElement clubLevelElementPrefab;
        /// <summary>
        /// Both containers are created on first use in RefreshDetailInfo and reused on later
        /// refreshes.
        /// </summary>
        private SimpleElementContainer<ClubLevelElement> clubLevelElements;
        private SimpleElementContainer<ClubSchoolUIGroup> clubSchoolUIGroups;

        protected override void RefreshUI(ClubDetailUIContext? context)
        {
            if (!context.HasValue)
            {
                return;
            }

            RefreshBasicInfo(context.Value);
            // If the club is unlocked but not built, the "not built" text is shown. If it is not
            // unlocked, the "not unlocked" text is shown whether or not it is built.
            if (!context.Value.IsBuild || !context.Value.IsUnlock)
            {
                contentGo.SetActive(false);
                levelGroupGo.SetActive(false);
                lockGo.SetActive(true);
                if (context.Value.IsUnlock)
                {
                    lockTxt.text = Framework.I18nMgr.GetText("社团没有建造", "这个社团还没有建造");
                }
                else
                {
                    lockTxt.text = Framework.I18nMgr.GetText("社团没有解锁", "这个社团还没有解锁");
                }
                return;
            }
            contentGo.SetActive(true);
            levelGroupGo.SetActive(true);
            lockGo.SetActive(false);
            RefreshDetailInfo(context.Value);


        }

        private void RefreshDetailInfo(ClubDetailUIContext data)
        {
            int clubLevel = data.Club.Level;
            var config = data.Club.ClubConfig;
            // Club level is zero-based and shown plus one, so level 0 reads as 1.
            levelTxt.text = Framework.I18nMgr.GetText("等级") + (clubLevel + 1).ToString();
            // The level icons are indexed by the zero-based level.
            levelIconImg.sprite = Module<ClubModule>.Instance.config.levelIcons[clubLevel];

            if (clubLevelElements == null)
            {
                clubLevelElements = new SimpleElementContainer<ClubLevelElement>(clubLevelElementPrefab, clubLevelElementRoot);
            }

            if (clubSchoolUIGroups == null)
            {
                clubSchoolUIGroups = new SimpleElementContainer<ClubSchoolUIGroup>(ObjectTable.GetUIDataInstanceComponment<ClubSchoolUIGroup>(), clubMatchRoot);
            }

          

            using var levelsScope = clubLevelElements.InitVisibleElementByScope();
            using var schoolUIGroupsScope = clubSchoolUIGroups.InitVisibleElementByScope();

            var maxLevel = config.levels.Length;
            // With 4 levels and level 2 the fill is 2/3, about 0.67. With one level or none the
            // fill is 0, which avoids dividing by zero.
            var lvProgress =  maxLevel <= 1 ? 0 : (float)clubLevel / (maxLevel - 1);
            levelProgressImg.fillAmount = lvProgress;
            
            
            if (!config.levels.IsNullOrEmpty())
            {
                // The loop runs maxLevel + 1 times. Row 0 is the club-unlock row, and row i reads
                // levels[i - 1]. With 3 levels the rows are 0 to 3.
                for (int i = 0; i <= maxLevel; i++)
                {

                    
                    config.levels.TryGetValue(i - 1, out var levelConfig);
                    // When no level config is found, levelConfig is null and so are the rewards.
                    var rewards = levelConfig?.rewards;
                    // 社团解锁奖品 
                    long OrgTemplateId = data.Club.ClubConfig.OrgTemplateId;
                    // Only row 0 does this. If the technology tree has an unlock node for the
                    // club's org template, the rewards become furniture-unlock events. Placeables
                    // that do not resolve to Furniture are skipped.
                    if (i == 0 && Module<TechnologyModule>.Instance.TechnologyUnlockMap.UnlockOrganizationDict.TryGetValue(OrgTemplateId, out var node))
                    {
                        rewards = new List<GameEvent>();
                        if (node.unlockContent.UnlockPlaceable != null)
                        {
                            foreach (var PlaceableTemplateId in node.unlockContent.UnlockPlaceable)
                            {
                                Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(PlaceableTemplateId, out var placeableBase);
                                if (placeableBase is Furniture furniture)
                                {
                                    rewards.Add(new UnlockFurnitureEvent() { furniture = furniture });
                                }
                            }
                        }
                    }
                    // A row is unlocked once the club's zero-based level reaches i, so with level
                    // 1 rows 0 and 1 are unlocked.
                    levelsScope.TakeOne().SetData(new ClubLevelElementContext()
                    {
                        Level = i, Unlock = clubLevel >= i, Rewards = rewards, Club = data.Club
                    });
                }
            }

            
        
            // Court scores are refreshed before the match spot groups are filled.
            data.Club.ClubWidget.RefreshCourtScores(data.Club.ClubWidget);

            ClubSchoolUIGroup self = null;
            // Spots are walked in reverse. Each reused group has its SchoolUIElement cleared
            // before SetData so it cannot keep a stale element. The last group in this order that
            // sets one becomes the focus target.
            foreach (var matchSpot in data.Club.Spots.Reverse())
            {
                var group = schoolUIGroupsScope.TakeOne();
                group.SchoolUIElement = null;
                group.SetData(matchSpot, false,true);
                if (group.SchoolUIElement)
                {
                    self = group;
                }
            }
            
            // The call is delayed one frame after the groups are filled. If no group got a school
            // element it does nothing. Otherwise it rebuilds the content layout and then focuses
            // the scroll view on that element.
            FrameworkNs.Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
            {
                if (!self)
                {
                    return;
                }
                LayoutRebuilder.ForceRebuildLayoutImmediate(clubMatchScrollRect.content);
                UIUtility.Focus(clubMatchScrollRect, self.SchoolUIElement,new Vector2(20,20) );
            });
        }
        
        private void RefreshBasicInfo(ClubDetailUIContext data)
        {
            clubName.text = data.TemplatedOrganization.GetOrganizationTemplateName();
            clubDescribe.text = data.TemplatedOrganization.BuildFacility.facility.GetFacilityDescription();
            clubIcon.sprite = data.TemplatedOrganization.GetBigIcon();

            var basicPropertyType = data.Club.ClubConfig.basePropertyType;
            // The background uses the property color at alpha 0.4, while the border line uses the
            // full color.
            clubIconBg.color = ColorPlatteUtil.GetColorByBasePropertyType(basicPropertyType).ReplateA(0.4f);
            clubIconBgLine.color = ColorPlatteUtil.GetColorByBasePropertyType(basicPropertyType);
            string categoryText =
                TextTable.CategoryTypeText(CurrencyExtensions.BasePropertyToCagegory(basicPropertyType));
            string action = Framework.I18nMgr.GetText("社团");

        }
    }
}
