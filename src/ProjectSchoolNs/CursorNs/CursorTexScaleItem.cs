/*
 * Serializable pairing of a scale factor with a cursor texture.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.CursorNs
{
    [Serializable]
    public struct CursorTexScaleItem
    {
        public float Factor;
        public Texture2D CursorTex;
    }
}
