using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// 格挡模式，遇阻断
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "DataTable/MapData/HollowStyle")]
    public class HollowStyle : StructureStyle
    {
     
    }
}
