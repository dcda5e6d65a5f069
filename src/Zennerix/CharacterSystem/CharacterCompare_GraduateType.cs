/*
 * Sorts students into three graduation tiers compared in ascending order. A student gets 2 when
 * the club member yields a recommended school and 1 when major progress is at least 0.6. Everyone
 * else, including non-students, gets 0.
 */
using System;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_GraduateType : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                int aValue = GetValue(x);
                int bValue = GetValue(y);
                // For example, a recommended student (2) against one with 0.7 progress (1) gives
                // 1, which places the recommended student after the other.
                return aValue.CompareTo(bValue);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Failures are logged and x is reported as smaller rather than letting the
                // exception escape the comparison.
                return -1;
            }
        }

       private int GetValue(CharacterEntity c)
       {
           Student student = c.Job as Student;
           if (student == null)
           {
               return 0;
           }
           
           ClubRecommendSchool school;
           int index;
           if (student.clubMember != null && student.clubMember.TryGetRecommendSchool(out school, out index))
           {
               return 2;
           }

           if (student.GetCurrentMajorProgress() >= 0.6f)
           {
               return 1;
           }
           
           return 0;
           
       }
    }
}
