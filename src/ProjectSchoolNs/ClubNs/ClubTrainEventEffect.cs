/*
 * Applies a club's free-practice gain to a student who uses a training slot. It runs only when the
 * owner is an InteractiveSlot and the character is a Student with a club. The slot furniture's
 * level picks both the per-use gain and the daily cap from the club config. A shared static
 * ModifyCharacterValueEffect is refilled on each call and invoked to raise the student's second
 * property. Each member's daily running total resets when its stored day differs from TimeModule's
 * TotalDay.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.Map;
using Zennerix.MissionSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ClubNs;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubTrainEventEffect : CharacterEventEffect
    {
        /// <summary>
        /// One instance is shared by every call, and its fields are overwritten each time, so no
        /// value carries meaning from one call to the next.
        /// </summary>
        private static ModifyCharacterValueEffect tempEffect = new ModifyCharacterValueEffect();

        public override void Invoke(Zennerix.CharacterSystem.CharacterEntity character)
        {
            if (this.owner != null)
            {
                var slot = (owner as InteractiveSlot);
                if (slot == null)
                {
                    return;
                }

                if (character.Job is Student student && student.ClubWidget != null)
                {
                    var club = student.ClubWidget;
                    // The length check guards indexing freeTrainvalue by the furniture level; a
                    // level at or past the array end falls to the error log below.
                    if (club.ClubConfig.freeTrainvalue != null &&
                        club.ClubConfig.freeTrainvalue.Length > slot.OwnerFurniture.furniture.Level)
                    {
                        //副属性刷新
                        if (tempEffect == null)
                        {
                            tempEffect = new ModifyCharacterValueEffect();
                        }

                        tempEffect.modifyType = ModifyCharacterValueEffect.ModifyType.ModifySecondProperty;
                        tempEffect.secondPropertyType = club.ClubConfig.FreeTrainSecondPropertyType;
                        tempEffect.value = club.ClubConfig.freeTrainvalue[slot.OwnerFurniture.furniture.Level];
                        // Day rollover: with freeTrainDay 5 and TotalDay 6, the running total
                        // drops to 0 and 6 is stored, so the cap applies per day.
                        if (student.clubMember.freeTrainDay !=
                            Module<TimeModule>.Instance.TotalDay)
                        {
                            student.clubMember.todayFreeTrainValue = 0;   
                            student.clubMember.freeTrainDay =
                                Module<TimeModule>.Instance.TotalDay;
                        }

                        // Once the day's total would reach the cap, free practice gains nothing
                        // more that day.
                        if (student.clubMember.todayFreeTrainValue + tempEffect.value <
                            club.ClubConfig.freeTrainMaxValuePerDay[
                                slot.OwnerFurniture.furniture.Level])
                        {
                            // Example: gain 3, cap 10, total so far 6 gives 6 + 3 = 9 < 10, so the
                            // total becomes 9 and the effect runs; the next use gives 12, which is
                            // not below 10, so nothing is applied.
                            student.clubMember.todayFreeTrainValue +=
                                tempEffect.value;
                            tempEffect.Invoke(character);                        
                        }
                    }
                    else
                    {
                        // Reached when the club config has no free-practice gain array or the
                        // array is too short for this furniture level.
                        Debug.LogError("社团闲暇训练配置错误");
                    }
                }
            }
        }
    }
}
