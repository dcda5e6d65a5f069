/*
 * Event base class that collects characters near a world position so subclasses can act on them.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
    public abstract class RangeablePlaceableEvent : PlaceableEventBase
    {
        public int spreadRadius;
        public int maxFindCharacterCount;
        public ConditionSelecter FindCharacterCondition;
        public Func<CharacterEntity, bool> overwrideCharacterCondition;

        public virtual void FindRangeCharacter(Vector3 worldPosition, List<CharacterEntity> characterGroup)
        {
            // The list is cleared first, so the caller can reuse one list across calls.
            characterGroup.Clear();
            // Queried with extent spreadRadius on x and z and 1 on y, and capped at
            // maxFindCharacterCount.
            FrameworkNs.Module<CharacterModule>.Instance.GetNearbyCharacter(worldPosition, new Vector3(spreadRadius, 1f, spreadRadius), characterGroup, maxFindCharacterCount);

            if (overwrideCharacterCondition != null)
            {
                // Iterates backwards so that RemoveAt does not shift unvisited entries.
                for (int i = characterGroup.Count - 1; i >= 0; i--)
                {
                    if (!overwrideCharacterCondition(characterGroup[i]))
                    {
                        characterGroup.RemoveAt(i);
                    }
                }
            }

            if (FindCharacterCondition.Condition != null)
            {
                for (int i = characterGroup.Count - 1; i >= 0; i--)
                {
                    // Item1 of the returned tuple is taken as the pass flag.
                    if (!FindCharacterCondition.Condition.CheckCondition(characterGroup[i]).Item1)
                    {
                        characterGroup.RemoveAt(i);
                    }
                }
                // When a configured condition exists, the method returns here, so cats are
                // filtered out only when no condition is configured.
                return;
            }

            for (int i = characterGroup.Count - 1; i >= 0; i--)
            {
                if (characterGroup[i].Job.JobType == CharacterJobType.cat)
                {
                    characterGroup.RemoveAt(i);
                }
            }
        }
    }
}
