/*
 * Asset describing a named group of furniture ids with a box icon and its own unique id; the
 * sources reference is runtime-only and is not serialized.
 */
using FrameworkNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/FurnitureIdGroup", fileName = "FurnitureIdGroup")]
    public class FurnitureIdGroup : ScriptableObject
    {
        [I18nText]
        public I18nText GroupName;
        [UniqueId]
        public long Id;
        [FurnitureSelector]
        public List<long> Ids = new List<long>();
        public Sprite BoxIcon;

        [NonSerialized]
        public I_GameContentSources sources;
    }
}
