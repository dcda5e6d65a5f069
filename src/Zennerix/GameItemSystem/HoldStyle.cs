/*
 * Obsolete hold setup naming an optional style name, a bone to attach to, and position, rotation
 * and scale offsets.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Zennerix.GameItemSystem
{
    [Obsolete]
    public struct HoldStyle
    {
        [CanBeNull] public string name;
        public CharacterBonePart bone;
        public Vector3 positionOffset;
        public Vector3 rotateOffset;
        public Vector3 scaleOffset;
    }
}
