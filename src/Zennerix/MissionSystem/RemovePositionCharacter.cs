/*
 * Position effect that removes characters within a range of a position, optionally only those that
 * pass a condition.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class RemovePositionCharacter : PositionEventEffect
    {
        public ConditionSelecter condition;

        public override string getEventMessage()
        {
            return ToString();
        }

        public override string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        public override void Invoke(Vector3 position, float range)
        {
            var list = new List<CharacterEntity>();
            // Candidates from this box-shaped query are kept below only if their straight-line
            // distance to position is at most range.
            Module<CharacterModule>.Instance.GetNearbyCharacter(position, new Vector3(range, 1, range),list);
            foreach(var character in list)
            {
                // A null condition accepts every character; otherwise the first item of
                // CheckCondition's result decides.
                if (condition.Condition == null || condition.Condition.CheckCondition(character).Item1)
                {
                    if (Vector3.Distance(character.Position, position) <= range)
                    {
                        Module<CharacterModule>.Instance.RemoveCharacterInstance(character);
                    }
                }
            }
           
        }
    }
}
