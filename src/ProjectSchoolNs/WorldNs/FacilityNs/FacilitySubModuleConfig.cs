/*
 * Holds the facility module's configuration: the default template id used as a fallback, template
 * asset references, template lists per type, and the technology node that unlocks cloning.
 * FacilitySubModule reads these values in OnLoad and in CanClone. It also defines the facility
 * state objects, which share one instance per state and answer for name, progress and service
 * availability.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using Zennerix.School.Subject;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/FacilitySubModuleConfig", fileName = "FacilitySubModuleConfig")]
    public class FacilitySubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        [FacilitySelector]
        public long DefaultFacilityId;

        public List<FacilityConfigItem> FacilityConfigItems = new();

        public List<FacilityTypeConfigItem> FacilityTypeConfigItems = new();


        public TechnologyNode unlockClone;

        [System.Serializable]
        public struct FacilityConfigItem : FrameworkNs.AssetNs.IAssetVirtualReference<long>, FrameworkNs.AssetNs.IAssetVirtualReference
        {
            public long Id;
            public string AssetPath;

            string FrameworkNs.AssetNs.IAssetVirtualReference.VirtualPath => AssetPath;

            long FrameworkNs.AssetNs.IAssetVirtualReference<long>.Key => Id;
        }

        [System.Serializable]
        public struct FacilityTypeConfigItem
        {
            public int TypeId;

            /// <summary>
            /// Lookups by type use only the first id of this array.
            /// </summary>
            [FacilitySelector]
            public long[] Ids;
        }
    }

    public interface IFacilityState
    {
        string GetName();

        /// <summary>
        /// Default members: progress is -1 and service is available unless a state declares
        /// otherwise; every state shown keeps -1.
        /// </summary>
        public float Getprogress() => -1;

        public bool IsServiceAvailable => true;
    }

    /// <summary>
    /// The private constructor and static State field give one shared instance per state, so states
    /// can be compared by reference.
    /// </summary>
    public sealed class OpenState : IFacilityState
    {
        private OpenState()
        {
        }

        public string GetName()
        {
            return FrameworkNs.Framework.I18nMgr.GetText("开启");
        }

        public float Getprogress() => -1;

        public static readonly OpenState State = new OpenState();
    }

    public sealed class CloseState : IFacilityState
    {
        private CloseState()
        {
        }

        /// <summary>
        /// Declared public, this property implements the interface member, so through
        /// IFacilityState a closed facility reports no service. UnworkState does the same, while
        /// OpenState and WorkState keep the default true.
        /// </summary>
        public bool IsServiceAvailable => false;
        public string GetName()
        {
            return FrameworkNs.Framework.I18nMgr.GetText("关闭");
        }

        public float Getprogress() => -1;

        public static readonly CloseState State = new CloseState();
    }

    public sealed class WorkState : IFacilityState
    {
        private WorkState()
        {
        }

        public string GetName()
        {
            return FrameworkNs.Framework.I18nMgr.GetText("营业中");
        }

        public static readonly WorkState State = new WorkState();
    }

    public sealed class UnworkState : IFacilityState
    {
        public bool IsServiceAvailable => false;

        private UnworkState()
        {
        }

        public string GetName()
        {
            return FrameworkNs.Framework.I18nMgr.GetText("未营业");
        }

        public static readonly UnworkState State = new UnworkState();
    }
}
