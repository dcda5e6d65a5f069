/*
 * Abstract base for layouts that turn an index into a Vector4 point, with xyz as the position and
 * w as a yaw angle. The non-serialized actor, circle and character fields give subclasses their
 * runtime context.
 */
using EventCircle;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using System;
using UnityEngine;

namespace ActorFinder
{
    [Serializable]
    [OdinSerializeFlag]
    public abstract class ActorLayout
    {
        [NonSerialized]
        public Actor curentActor;
        [NonSerialized]
        public EventCircleInstanceV2 circle;
        [NonSerialized]
        public CharacterEntity character;

        public abstract Vector4 GetlocalPoint(int id);

        public bool IsWorldPos
        {
            get; set;
        }
    }
}
