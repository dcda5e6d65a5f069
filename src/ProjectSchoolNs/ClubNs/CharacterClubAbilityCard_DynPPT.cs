/*
 * A general club card that shows a character's name, job, icon and grade-coloured background, and
 * every frame the per-talent values and club job state for the selected club. It also owns the
 * static viewclub, which this card, CharacterClubAbilityCard and ClubAbilityFilter_DynPPT fall
 * back to when ClubModule has no current selection.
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
using Zennerix.CharacterSystem;
using UnityEngine.Events;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// 社团-通用卡片
    /// </summary>
    public class CharacterClubAbilityCard_DynPPT : CharacterCardV2
    {

        /// <summary>
        /// 角色名称
        /// </summary>
        [SerializeField] private TextMeshProUGUI CharacterName;

        /// <summary>
        /// 职业
        /// </summary>
        [SerializeField] private TextMeshProUGUI ClassName;

        [SerializeField] private Transform clubAbilityRoot;
        [SerializeField] private TextMeshProUGUI clubAbilityTxtPrefab;

        /// <summary>
        /// 工作状态
        /// </summary>
        [SerializeField] private TextMeshProUGUI workState;
        /// <summary>
        /// Created on the first refresh from clubAbilityTxtPrefab under clubAbilityRoot and reused
        /// afterwards.
        /// </summary>
        private SimpleElementContainer<TextMeshProUGUI> clubAbilitys;

        /// <summary>
        /// Given the student's grade colour in SetData.
        /// </summary>
        public Image iconBg;
        public Image characterIcon;

        /// <summary>
        /// 是否展示角色的社团属性
        /// </summary>
        [SerializeField] private bool showAbility = true;

        /// <summary>
        /// Static, so a single value is shared by every card and filter that reads it and stays
        /// until something assigns it again.
        /// </summary>
        public static ClubBase viewclub;

        public override void SetData(CharacterEntity character)
        {
            curCharacter = character;
            CharacterName.text = curCharacter.CharacterInfo.CharacterName;
            if (ClassName)
            {
                ClassName.text = character.Job.JobName;
            }
            icon.sprite = character.CharacterInfo.Icon;
            // Fills the card once immediately instead of waiting for the first Update.
            RefreshData();

            ///因为规定了社团里面的卡片是三个方形框，这个才能框数字的框，所以数值框的时候看背景框的颜色选定
            if (iconBg != null && character.Job.JobType == CharacterJobType.student)
            {
                // The cast to Student relies on the JobType check in the condition.
                iconBg.color = ColorPlatteUtil.GetGradeColor(((Student) curCharacter.Job).Level);
            }
        }


        /// <summary>
        /// Refreshes every frame so the shown values track the selected club and the character.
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

            // Only when nothing is selected in ClubModule does the card use viewclub. With no club
            // at all, the refresh stops and the old texts stay.
            if (club == null && viewclub != null)
            {
                club = viewclub;
            }

            if (club == null) return;

            if (showAbility)
            {
                if (clubAbilitys == null)
                {
                    clubAbilitys = new SimpleElementContainer<TextMeshProUGUI>(clubAbilityTxtPrefab, clubAbilityRoot);
                }
                // One element is taken per TelentUsage entry, in config order, and given the
                // character's raw value for that talent.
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
            if (workState != null)
            {
                var job = curCharacter.CharacterInfo.Job;
                // A found club job name is shown in the normal key colour. Otherwise the localised
                // not-in-club text is shown in the good key colour.
                if (job != null && job.TryGetJobName( JobNumber.Club, out var nowjob))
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
