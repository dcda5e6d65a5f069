/*
 * ScriptableObject asset that ModManager fetches through the config manager. It holds the default
 * mod icon, the per-channel display entries, the per-asset-type edit panel settings and the prefab
 * instantiated for edit mode.
 */
using ModFrameworkNs.Publish;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    [CreateAssetMenu(fileName = "ModManagerConfig", menuName = "DataTable/Mod/ModManagerConfig")]
    public class ModManagerConfig : ScriptableObject, IConfig
    {

        public Sprite DefaultModIcon;
        [I18nText]
        public ChannelConfig[] ChannelConfigs;
        public ModAssetEditPanelConfig[] ModAssetEditPanelConfigs;

        public ModEditUIRoot ModEditRootPrefab;

    }
}
