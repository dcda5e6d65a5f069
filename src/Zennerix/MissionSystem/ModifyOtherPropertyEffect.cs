/*
 * Marked obsolete in favour of the extended-property effect, it adds delta to a character's
 * internal extended property or multiplies it by delta, then clamps toward range only in the
 * direction given by the sign of delta.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [System.Obsolete("use ModifyInternalExtendedPropertyPropertyEffect")]
    public class ModifyOtherPropertyEffect : CharacterEventEffect
    {
        public enum Method { Add, Mutiply }

        public InternalExtendedPropertyType type;
        public float delta;
        public Method method;
        public Vector2 range;

        public override string getEventMessage(CharacterEntity character)
        {
            return "";
        }

        public override void Invoke(CharacterEntity character)
        {
            float orig = character.CharacterInfo.ExtendedProperty[type];
            switch (method)
            {
                case Method.Add: orig += delta; break;
                case Method.Mutiply: orig *= delta; break;
                default: break;
            }

            // Example: value 3 with delta -5 and range (0,10) gives -2, which is raised to 0; a
            // delta of 0 skips both clamps.
            if (delta > 0)
                orig = Mathf.Min(range.y, orig);

            if (delta < 0)
                orig = Mathf.Max(range.x, orig);

            character.CharacterInfo.SetExtendedProperty(type, orig);
        }




    }
}
