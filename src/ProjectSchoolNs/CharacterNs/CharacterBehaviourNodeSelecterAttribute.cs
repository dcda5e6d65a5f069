/*
 * Attribute that carries a behaviour id, passed to its constructor and readable through
 * BehaviourId.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterBehaviourNodeSelecterAttribute : Attribute
    {
        public CharacterBehaviourNodeSelecterAttribute(long behaviourId)
        {
            BehaviourId = behaviourId;
        }

        public long BehaviourId { get; }
    }
}
