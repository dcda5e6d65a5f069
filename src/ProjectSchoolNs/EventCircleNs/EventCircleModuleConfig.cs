/*
 * A ScriptableObject that lists event-circle assets as id, name and path entries.
 * EventCircleModule reads it to build its lookup maps, and each entry exposes its path and id
 * through the virtual-reference interfaces.
 */
using System.Collections.Generic;
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.EventCircleNs
{
    [CreateAssetMenu(menuName = "DataTable/EventCircle")]
    public class EventCircleModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public List<EventCircleReference> EventCircleAssetItems = new List<EventCircleReference>();
    }

    [System.Serializable]
    public struct EventCircleReference : IAssetVirtualReference<long>, IAssetVirtualReference
    {
        public long Id;
        public string Name;

        public string Path;

        string IAssetVirtualReference.VirtualPath => Path;

        long IAssetVirtualReference<long>.Key => Id;
    }

    public class EventCircleSelectorAttribute : System.Attribute { }
}
