/*
 * Two serializable comparers sort characters in descending order by a club-based score: one by the
 * character's ability power in the club, the other by the club config's talent calculation. Both
 * take the club module's current selection and fall back to the static viewclub of
 * CharacterClubAbilityCard_DynPPT. If neither is set, every pair compares as equal. Exceptions are
 * logged, and the pair is then reported as x before y.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    [Serializable]
    public class CharacterCompare_ClubScore : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                ClubBase currentClub = Module<ClubModule>.Instance.GetCurrentSelected();
                
                // 其他界面, 传入ViewClub 使用外部 club信息
                if (currentClub == null && CharacterClubAbilityCard_DynPPT.viewclub != null)
                {
                    currentClub = CharacterClubAbilityCard_DynPPT.viewclub;
                }
                    
                if (currentClub == null)
                {
                    return 0;
                }
                float sx = GetValue(x, currentClub);
                float sy = GetValue(y, currentClub);
		
                // The arguments are swapped so higher scores come first; for example, sx 3 and sy
                // 5 gives a positive result, which places y ahead of x.
                return Comparer<float>.Default.Compare(sy, sx);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }

        private float GetValue(CharacterEntity characterEntity, ClubBase club)
        {
            // Null characters and non-students score -1, while a student with no ability data
            // scores 0, so in descending order non-students land after students without ability.
            if (characterEntity==null || characterEntity.Job is not Student student)
                return -1f;

            float result = 0;
            StudentClubData clubData = student.GetClubData(club);
            if (clubData.ability != null)
            {
                result = clubData.ability.power;
            }
            return result;
        }
    }
    [Serializable]
    public class CharacterCompare_Talent : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                float sx = 0, sy = 0;
                ClubBase club = Module<ClubModule>.Instance.GetCurrentSelected();
                
                // 其他界面, 传入ViewClub 使用外部 club信息
                if (club == null && CharacterClubAbilityCard_DynPPT.viewclub != null)
                {
                    club = CharacterClubAbilityCard_DynPPT.viewclub;
                }
                
                if (club == null)
                {
                    return 0;
                }
                // Talent is computed from each character's CharacterInfo; a null x or y throws
                // here and ends in the catch block.
                sx = club.ClubConfig.CalculateTalent(x.CharacterInfo);
                sy = club.ClubConfig.CalculateTalent(y.CharacterInfo);
			
                return Comparer<float>.Default.Compare(sy, sx);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }
}
