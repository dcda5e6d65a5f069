/*
 * Changes one internal extended property of a character by adding Delta or multiplying by it, then
 * clamps only in the direction given by the sign of Delta.
 */
using System;
using System.Linq;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Serializable]
    public class ModifyInternalExtendedPropertyPropertyEffect : CharacterEventEffect
    {
        public enum MethodEnum { Add, Mutiply }

        public InternalExtendedPropertyType Type;
        public float Delta;
        public MethodEnum Method;
        public Vector2 Range;

        public override string getEventMessage(CharacterEntity character)
        {
            return "";
        }

        public override void Invoke(CharacterEntity character)
        {
            float orig = character.CharacterInfo.ExtendedProperty[Type];
            switch (Method)
            {
                case MethodEnum.Add: orig += Delta; break;
                case MethodEnum.Mutiply: orig *= Delta; break;
                default: break;
            }

            // A positive Delta caps the result at Range.y, and a negative one floors it at
            // Range.x. For example, value 8 with Delta 5 and Range (0,10) becomes 10, and a Delta
            // of 0 skips both clamps. Multiplying by 0.5 also counts as positive, so only the
            // upper cap applies.
            if (Delta > 0)
                orig = Mathf.Min(Range.y, orig);

            if (Delta < 0)
                orig = Mathf.Max(Range.x, orig);

            character.CharacterInfo.SetExtendedProperty(Type, orig);
        }
    }
}
