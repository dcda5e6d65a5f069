/*
 * Serialized settings that MissionModule reads on load: an id-to-path table for mission graph
 * assets, ids refused as obsolete, old-to-new id replacements, ids opened once after an archive
 * loads, and upgrade steps run after that. MissionConfigReference exposes each path entry to the
 * asset system with the mission id as key.
 */
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.MissionNs
{
    [System.Serializable]
    public struct MissionConfigReference : IAssetVirtualReference<long>
    {
        public long MissionId;
        public string Path;

        string IAssetVirtualReference.VirtualPath => Path;
        long IAssetVirtualReference<long>.Key => MissionId;
    }

    [CreateAssetMenu(menuName = "DataTable/System/MissionModuleConfig", fileName = "MissionModuleConfig")]
    public class MissionModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        [MissionSelector]
        public long[] ObsoleteMissionIds;
        public MissionReplacementItem[] MissionReplacementItems;
        [MissionSelector]
        public long[] NewUnqiueMissionIds;
        [SerializeReference]
        public IMissionUpgrade[] MissionUpgrades;
        public System.Collections.Generic.List<MissionConfigReference> MissionConfigPaths = new System.Collections.Generic.List<MissionConfigReference>();
    }
}
