/*
 * Sends nearby students to the furniture it is run on, through a configured behaviour group, when
 * they still have an unfinished course tied to that furniture's template. If the furniture has a
 * PositionDistributer, each student takes one of its positions and gives it back when the
 * behaviour finishes. Without one, every qualifying student is sent to the furniture's own
 * position.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map.Object;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [System.Serializable]
    public class AttractCharacterStudy : RangeablePlaceableEvent
    {
        [SerializeField, CharacterBehaviourSelecter]
        long behaviour;

        public override void Excuate(I_FollowableTarget furniture)
        {
            if (furniture is not FurnitureInstance fi) return;
            // Templates with no entry in the course map attract nobody.
            if (Module<LessonModule>.Instance.FurnitureCourseMap.TryGetValue(fi.TempleteId, out var courses) == false) return;
            PositionDistributer distributer = null;
            fi.Furnitureinstance.TryGetComponent(out distributer);
            // The pooled list goes back to the pool when the scope is disposed at method exit.
            using var scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>();
            FindRangeCharacter(furniture.GetPosition(), scope.Collection);
            foreach (var character in scope.Collection)
            {
                // Once every distributer position is taken, the remaining characters are not
                // considered.
                if (distributer && !distributer.HasUnused)
                {
                    return;
                }
                if (character.Job is not Student student) continue;
                bool hasUnfinishedCourse = false;
                foreach (var item in courses)
                {
                    // A course counts as unfinished if the student has no knowledge record for it
                    // or its progress is below 1; for example, 0.7 counts. One unfinished course
                    // is enough.
                    if (!student.Knowledge.TryGetValue(item.CourseId, out var knowledge) || !(knowledge.Progress >= 1f))
                    {
                        hasUnfinishedCourse = true;
                        break;
                    }
                }
                if (hasUnfinishedCourse)
                {
                    if (!distributer)
                    {
                        character.AddBehaviourGroupById(behaviour, new[] {
                            new CharacterBehaviour.MemoryLink(furniture, "InteractiveTarget"),
                            new CharacterBehaviour.MemoryLink(fi.Furnitureinstance.transform.position, "Position") })
                        .OnBehaviourFinish += () => distributer?.Return(character);
                    }
                    else if (distributer.TryRequestPosition(character, out var pos))
                    {
                        character.AddBehaviourGroupById(behaviour, new[] {
                            new CharacterBehaviour.MemoryLink(furniture, "InteractiveTarget"),
                            new CharacterBehaviour.MemoryLink(pos, "Position") })
                        .OnBehaviourFinish += () => distributer.Return(character);
                    }
                }
            }
        }
    }
}
