/*
 * Compares characters by the extended property value keyed by Id, with operands reversed so that
 * larger values compare as smaller. This applies only while a club is selected or being viewed;
 * otherwise every pair ties.
 */
using System;
using FrameworkNs;
using Newtonsoft.Json;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_ExtendedProperty : CharacterCompare
    {
        public long Id;
        
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var curClub = Module<ClubModule>.Instance.GetCurrentSelected();
            // When no club is currently selected, the club being viewed in the ability card counts
            // instead.
            if(curClub == null && CharacterClubAbilityCard_DynPPT.viewclub != null)
            {
                curClub = CharacterClubAbilityCard_DynPPT.viewclub;
            }

            if(curClub == null)
            {
                return 0;
            }

            float xValue = x.CharacterInfo.ExtendedProperty[Id];
            float yValue = y.CharacterInfo.ExtendedProperty[Id];
            return yValue.CompareTo(xValue);
        }
    }
}
