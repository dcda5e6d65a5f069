/*
 * A structure style whose shape comes from a procedural graph. It also carries the furniture agent
 * it is tied to and settings for ground padding, placement, lighting, navmesh area, and collider
 * and selection bounds.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Zennerix.Procedural;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.MapNs;
using FrameworkNs;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// 程序化资源，作为图在这里引用
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MapData/ProcedureStructureStyle")]
    public class ProcedureStructureStyle : StructureStyle
    {
        
        public ProceduralGraph graph;
        /// <summary>
        /// 图来源的对应的放置物，对应的快捷选择层面
        /// </summary>
        public Furniture agent;
        /// <summary>
        /// 是否铺平地面
        /// </summary>
        public bool padGround;
        public int padGroundID;
        public bool firstFloorOnly;

        public bool CanplaceOnAir;

        public MapStateBlockV2 state;
        public PadBlock pad;

        public float transparency;
        public bool isLight;
        public Color lightIntensity;

        public bool failOnAnyPointFail;

        /// <summary>
        /// Not stored per asset. It reads and writes the static BlockUtility.drawPart, so setting
        /// it through any style changes the value for every user of BlockUtility.
        /// </summary>
        public BlockUtility.DrawPart DrawPart
        {
            get => BlockUtility.drawPart;
            set => BlockUtility.drawPart = value;
        }

        public NavmeshAreaEnum NavmeshArea;

        public Bounds navmeshBound;
        public Bounds coliderBound;
        public float selectBoundScale;
        public float selectBoundYScale;
        public float selectBoundYOffset;
    }
}
