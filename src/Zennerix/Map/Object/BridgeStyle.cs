using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// 搭桥模式，本地图架构
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MapData/BridgeStyle")]
    public class BridgeStyle : StructureStyle
    {
        
    }
}
