/*
 * A club screen card for one character. SetData fills in the name, job, icon and a grade-coloured
 * background. RefreshData runs on every frame and fills in the student's talent percentage,
 * floored club power, per-talent values and club job state. These use the club selected in
 * ClubModule, or the static viewclub of CharacterClubAbilityCard_DynPPT when nothing is selected.
 * Non-student characters get only the SetData fields.
 */
using System;
using TMPro;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using UnityEngine.Events;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// 社团-个性化角色派系卡片
    /// </summary>
    public class CharacterClubAbilityCard : CharacterCardV2
    {
        /// <summary>
        /// 角色名称
        /// </summary>
        [SerializeField] private TextMeshProUGUI CharacterName;

        /// <summary>
        /// 职业
        /// </summary>
        [SerializeField] private TextMeshProUGUI ClassName;

        /// <summary>
        /// 才能数值
        /// </summary>
        [SerializeField] private TextMeshProUGUI talentProperty;

        /// <summary>
        /// 分数
        /// </summary>
        [SerializeField] private TextMeshProUGUI scoreProperty;

        /// <summary>
        /// When on, one text element per talent entry of the club config is shown under
        /// clubAbilityRoot.
        /// </summary>
        [SerializeField] private bool showAbility = true;
        [SerializeField] private Transform clubAbilityRoot;
        [SerializeField] private TextMeshProUGUI clubAbilityTxtPrefab;
        [SerializeField] private TextMeshProUGUI workState;
        /// <summary>
        /// Built lazily on the first refresh from clubAbilityTxtPrefab under clubAbilityRoot, then
        /// reused every frame.
        /// </summary>
        private SimpleElementContainer<TextMeshProUGUI> clubAbilitys;

        /// <summary>
        /// Tinted with the student's grade colour in SetData.
        /// </summary>
        public Image iconBg;
        public Image characterIcon;

        public override void SetData(CharacterEntity character)
        {
            curCharacter = character;
            CharacterName.text = curCharacter.CharacterInfo.CharacterName;
            if (ClassName)
            {
                ClassName.text = character.Job.JobName;
            }
            icon.sprite = character.CharacterInfo.Icon;
            // Refreshes once immediately so the card is filled before its first Update.
            RefreshData();

            ///因为规定了社团里面的卡片是三个方形框，这个才能框数字的框，所以数值框的时候看背景框的颜色选定
            if (iconBg != null && character.Job.JobType == CharacterJobType.student)
            {
                // The cast relies on the JobType check just above.
                iconBg.color = ColorPlatteUtil.GetGradeColor(((Student) curCharacter.Job).Level);
            }
        }

        /// <summary>
        /// Refreshing every frame lets the card follow changes of the selected club or of the
        /// character's values without a separate notification.
        /// </summary>
        private void Update()
        {
            RefreshData();
        }

        private void RefreshData()
        {
            if (!(curCharacter.Job is Student student))
                return;
            var club = FrameworkNs.Module<ClubModule>.Instance.GetCurrentSelected();

            // The static viewclub on the other card type is used only when ClubModule has no
            // current selection. With neither, the refresh stops and the previous texts stay.
            if (club == null && CharacterClubAbilityCard_DynPPT.viewclub != null)
            {
                club = CharacterClubAbilityCard_DynPPT.viewclub;
            }

            if (club == null) return;

            if (talentProperty)
            {
                // The club config computes the talent from the character info, and TextUtil
                // formats it as a percentage.
                talentProperty.text =
                    TextUtil.Percent(club.ClubConfig.CalculateTalent(student.CharacterEntity.CharacterInfo));
            }

            var clubData = student.GetClubData(club);

            if (scoreProperty)
            {
                float score = 0;
                // The power is floored before formatting. For example, 12.7 becomes 12 and shows
                // as "12", so "0.##" never shows decimals here.
                score = Mathf.FloorToInt(clubData.ability.power);
                scoreProperty.text = score.ToString("0.##");
            }

            if (showAbility)
            {
                if (clubAbilitys == null)
                {
                    clubAbilitys = new SimpleElementContainer<TextMeshProUGUI>(clubAbilityTxtPrefab, clubAbilityRoot);
                }
                // Elements are taken again inside this scope on every refresh, one per TelentUsage
                // entry in config order, each showing that entry's raw value for the character.
                using (var clc = clubAbilitys.InitVisibleElementByScope())
                {
                    for (int i = 0; i < club.ClubConfig.TelentUsage.Length; i++)
                    {
                        var item = clc.TakeOne(true);
                        item.text = club.ClubConfig.TelentUsage[i].GetRawValueText(curCharacter.CharacterInfo);
                    }
                }
            }

            ///派系工作状态
            if(workState!=null)
            {
                var job = curCharacter.CharacterInfo.Job;
                // A club job name, when found, is shown in the normal key colour. Otherwise the
                // localised not-in-club text is shown in the good key colour.
                if (job != null&&job.TryGetJobName(JobNumber.Club, out var nowjob))
                {
                    workState.text = nowjob;
                    workState.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                }
                else
                {
                    workState.text = Framework.I18nMgr.GetText("未加入社团");
                    workState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
            }
        }
    }
}
