/*
 * Serializable wrapper holding an array of extended property items for save data.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.PropertyNs
{
    [Serializable]
    public struct ExtendedProperty_PO
    {
        public ExtendedPropertyItem_PO[] Items;
    }
}
