/*
 * Ranks characters by a graduation value compared in ascending order. The value is the recommended
 * school's index when the club member yields one, otherwise the target major's difficulty once
 * major progress reaches 0.6, otherwise 0. Non-students score 0.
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
    public class CharacterCompare_Graduate : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                int aValue = GetValue(x);
                int bValue = GetValue(y);
            
                return aValue.CompareTo(bValue);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // An exception while reading either value is logged and x is reported as smaller,
                // so the sort continues.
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
               return index;
           }

           // A progress of exactly 0.6 qualifies; 0.59 does not.
           if (student.GetCurrentMajorProgress() >= 0.6f)
           {
               return student.TargetMajor.difficulty;
           }
           
           return 0;
           
       }
    }
}
