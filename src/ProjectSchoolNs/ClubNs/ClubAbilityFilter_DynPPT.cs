/*
 * A character group filter that, when a club can be resolved, builds one sort button per talent
 * entry of the club config, with that talent's icon, a tooltip and a comparer. These pairs replace
 * ComparePairs before the base filter initialises its comparisons. The club is the one selected in
 * ClubModule, or CharacterClubAbilityCard_DynPPT.viewclub as a fallback. With the ability view off
 * or no club, only the base behaviour runs.
 */
using Cinemachine.Utility;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zennerix.Common;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubAbilityFilter_DynPPT : CharacterGroupFilter
    {
        #region UI更新

        [SerializeField] private bool showAbility = true;
        [SerializeField] private Transform clubAbilityRoot;
        [SerializeField] private SimpleContentUI clubAbilityPrefab;
        /// <summary>
        /// Created on first use from clubAbilityPrefab under clubAbilityRoot.
        /// </summary>
        private SimpleElementContainer<SimpleContentUI> clubAbilitys;

        #endregion

        public override void InitCompare(bool sort)
        {
            if (!showAbility)
            {
                base.InitCompare(sort);
                return;
            }

            var club = FrameworkNs.Module<ClubModule>.Instance.GetCurrentSelected();

            if (club == null&&CharacterClubAbilityCard_DynPPT.viewclub!=null)
            {
                club = CharacterClubAbilityCard_DynPPT.viewclub;
            }

            if (club == null)
            {
                base.InitCompare(sort);
                return;
            }

            if (clubAbilitys == null)
            {
                clubAbilitys = new SimpleElementContainer<SimpleContentUI>(clubAbilityPrefab, clubAbilityRoot);
            }

            using (var clc = clubAbilitys.InitVisibleElementByScope())
            {
                // The existing pairs are dropped so that only the current club's talents can be
                // compared.
                ComparePairs.Clear();

                if (showAbility)
                {
           
                    for (int i = 0; i < club.ClubConfig.TelentUsage.Length; i++)
                    {
                        var item = clc.TakeOne(true);
                        var property = club.ClubConfig.TelentUsage[i];
                        item.Icon.sprite = property.GetSprite();
                        // property is declared inside the loop, so each tooltip closure keeps its
                        // own talent instead of the last one.
                        item.tips.getTipsObject = () => TipsUtility.GetTextTips(property.GetPropertyName());
                     
                        ComparePairs.Add(new CharacterGroupFilter.ButtonComparePair
                        {
                            Btn = item.Btn,
                            CharacterCompare = property.GetCompare()
                        });
                    }
                }
                
                // Called inside the scope, so the base filter sees the freshly built buttons and
                // pairs.
                base.InitCompare(sort);
            }
        }
        
    }
}
