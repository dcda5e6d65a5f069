/*
 * Serializable pair of a commuting type and a recruit condition; SerializeReference lets the
 * condition field hold a subclass instance.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.Core.GameLoop
{
    [Serializable]
    public struct CommutingConditionConfig
    {
        public Zennerix.CharacterSystem.CommutingType commutingType;
        [SerializeReference]
        public Zennerix.CharacterSystem.RecruitCondition condition;
    }
}
