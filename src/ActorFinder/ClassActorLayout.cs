/*
 * Finds a world-space seat for the current character based on its job. A teacher gets the first
 * non-null interactive slot on furniture of type 202 in its class's facility. A student gets the
 * seat its class assigns for the student's main job slot. The slot's yaw goes into w. The result
 * is zero outside play mode, without a character, or when no slot is found.
 */
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;

namespace ActorFinder
{
    [Serializable]
    public class ClassActorLayout : ActorLayout
    {
        public override Vector4 GetlocalPoint(int id)
        {
            // Set before any early return, so callers treat the point as world coordinates even
            // when zero comes back.
            IsWorldPos = true;
            if (!Application.isPlaying||character==null)
            {
                return Vector4.zero;
            }
            
            switch (character.Job)
            {
                case Teacher teacher:
                    if (teacher.ownerClass != null&& teacher.ownerClass.MapFacility!=null)
                    {
                        // The using block disposes the pooled list handle even when the loop below
                        // returns early.
                        using (Pools.List<FurnitureInstance>.Get(out var instances))
                        {
                            teacher.ownerClass.MapFacility.FindFurnitureWinthType(new FurnitureTypeSelectorV2 { FurnitureTypeID = 202 }, instances);

                            // The search stops at the first furniture that has a non-null slot;
                            // the remaining furniture is not examined.
                            foreach (var student in instances)
                            {
                                if (student != null && student.interactiveSlot.Length > 0)
                                {
                                    foreach (var slot in student.interactiveSlot)
                                    {
                                        if (slot != null)
                                        {
                                            Vector4 point = slot.GetPosition();
                                            point.w = slot.transform.rotation.eulerAngles.y;
                                            return point;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Student student:
                    if (student.OwnerClass != null)
                    {
                        // The seat is chosen by the class from the student's main job slot and the
                        // character itself, and it may be null.
                        var slot = student.OwnerClass.GetSit(student.MainJobSlot, character);
                        if (slot != null)
                        {
                            Vector4 point = (slot.GetPosition());
                            point.w = slot.transform.rotation.eulerAngles.y;
                            return point;
                        }
                    }
                    break;
                default:
                    break;
            }
            //包括了所有学生和老师

            return Vector4.zero;
        }
    }
}
