/*
 * Asset listing the outside prefabs that OutSideSubModule indexes by GameObject name when it
 * loads.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace Zennerix.Map
{
    [CreateAssetMenu(menuName = "DataTable/MapData/OutSizeSubModuleConfig", fileName = "OutSizeSubModuleConfig")]
    public class OutSizeSubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public List<MapOutSide> MapOutSides = new List<MapOutSide>();
    }
}
