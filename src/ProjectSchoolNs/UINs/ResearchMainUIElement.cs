/*
 * Draws a research organization card with its star rank, name, efficiency as a percentage and a
 * row of teacher elements built from the organization's job slots. Each assigned member gets one
 * element, and after all members each unfilled capacity gets one empty placeholder. When the bound
 * ResearchWidget changes, BeforeChangeData unsubscribes from the old organization's star-rank
 * event and AfterChangeData subscribes to the new one, so rank changes redraw the card. The
 * facility button selects the organization on the map.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ResearchMainUIElement : DataUIBase<ResearchWidget>
    {
        [SerializeField] private ResearchTeacherUIElement researchTeacherUIElementPrefab;
        [SerializeField] private Transform researchTeacherUIElementRoot;
        [SerializeField] private TMP_Text levelTxt;
        [SerializeField] private TMP_Text nameTxt;
        [SerializeField] private TMP_Text xiaoLvTxt;
        [SerializeField] private Button facilityBtn;

        /// <summary>
        /// Created lazily on the first refresh that has an organization, then reused for every
        /// later refresh.
        /// </summary>
        private SimpleElementContainer<ResearchTeacherUIElement> researchTeacherUIElements;

        private void Awake()
        {
            if (facilityBtn)
            {
                facilityBtn.onClick.AddListener(OnClickFacility);
            }
        }

        private void OnClickFacility()
        {
            if (GenericData == null)
            {
                return;
            }

            // With the Large UI scale, the click does nothing.
            if (Singleton<SettingNs.GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.ModifyValue ==
                SettingNs.UIScale.Large)
            {
                return;
            }

            Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SelectObject(GenericData.organization);
        }


        protected override void BeforeChangeData(ResearchWidget oldData)
        {
            base.BeforeChangeData(oldData);
            if (oldData == null)
            {
                return;
            }

            if (oldData.organization == null)
            {
                return;
            }

            // Unsubscribing from the old organization before the new one is bound stops a previous
            // organization's rank change from redrawing this card.
            oldData.organization.OnStarRankChanged -= RefreshUI;
        }

        protected override void AfterChangeData(ResearchWidget newData)
        {
            base.AfterChangeData(newData);
            if (newData == null)
            {
                return;
            }

            if (newData.organization == null)
            {
                return;
            }

            newData.organization.OnStarRankChanged += RefreshUI;
        }

        protected override void RefreshUI(ResearchWidget data)
        {
            if (data == null)
            {
                return;
            }

            var organization = data.organization;
            if (organization == null)
            {
                return;
            }

            levelTxt.text = organization.StarRank.ToString();
            nameTxt.text = organization.GetName();
            // Efficiency is a fraction scaled to a whole percent with format "0", so 0.854 becomes
            // 85%.
            xiaoLvTxt.text = FrameworkNs.Framework.I18nMgr.GetText("研究效率", "研究效率") + "：" + (organization.efficiency * 100f).ToString("0") + "%";
            if (researchTeacherUIElements == null)
            {
                researchTeacherUIElements = new SimpleElementContainer<ResearchTeacherUIElement>(researchTeacherUIElementPrefab, researchTeacherUIElementRoot);
            }

            using (var initElementScope = researchTeacherUIElements.InitVisibleElementByScope())
            using (CollectionPool.GetCollectionScope<List<CharacterEntity>>())
            {
                // Empty places are counted across all slots and added only after every member, so
                // filled elements always come first. For example, a slot with capacity 3 and one
                // member plus a slot with capacity 2 and two members give three member elements,
                // then two empty ones.
                var emptyCount = 0;
                foreach (var (_, jobSlot) in organization.JobSlotDict)
                {
                    var members = jobSlot.GetMembers();
                    for (var i = 0; i < members.Count; i++)
                    {
                        var member = members[i];
                        initElementScope.TakeOne()
                                      .SetData(new ResearchTeacherUIElementContext()
                                      {
                                          CharacterEntity = member,
                                          ResearchWidget = data,
                                      });
                    }

                    // This adds capacity minus member count. If a slot has as many members as its
                    // capacity or more, nothing is added.
                    for (var i = members.Count; i < jobSlot.Capacity; i++)
                    {
                        emptyCount++;
                    }
                }

                for (int i = 0; i < emptyCount; i++)
                {
                    initElementScope.TakeOne()
                                  .SetData(new ResearchTeacherUIElementContext()
                                  {
                                      IsEmpty = true,
                                      ResearchWidget = data,
                                  });
                }
            }
        }
    }
}
