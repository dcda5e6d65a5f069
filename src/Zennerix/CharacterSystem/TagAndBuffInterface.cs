/*
 * Selector structs that store only a long id and look up the buff or tag through TagAndBuffModule
 * on every property read, returning null when the lookup fails.
 */
using ProjectSchoolNs.TagBuffNs;
using System;
using UnityEngine.Events;

namespace Zennerix.CharacterSystem
{
    public struct BuffSelecter
    {
        /// <summary>
        /// The attribute type shares this struct's name, so it is written with its full namespace.
        /// </summary>
        [ProjectSchoolNs.TagBuffNs.BuffSelecter]
        public long buffID;
        public Buff buff
        {
            get
            {
                if (FrameworkNs.Module<TagAndBuffModule>.Instance.TryGetBuff(buffID, out Buff buff))
                    return buff;
                return null;
            }
        }
    }

    [Obsolete("Use TagSelector")]
    public struct TagSelecter
    {
        [ProjectSchoolNs.TagBuffNs.TagSelecter]
        public long tagID;
        public Tag tag
        {
            get
            {
                if (FrameworkNs.Module<TagAndBuffModule>.Instance.TryGetTag(tagID, out Tag tag))
                    return tag;
                return null;
            }
        }
    }
}
