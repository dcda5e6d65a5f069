/*
 * Serializable scale and offset adjustment for one body part, chosen by a bodyPart value.
 */
using UnityEngine;
using System;

namespace ProjectSchoolNs
{
    [Serializable]
    public struct BodyModifyPart
    {
        public bodyPart part;
        public Vector3 scale;
        public Vector3 offset;
    }
}
