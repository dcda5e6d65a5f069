/*
 * Owns the map's procedural structure styles and its placed structures. On load it indexes the
 * style config table by id. TryGetStyle then loads a style asset from its config path the first
 * time that style is asked for, and caches it in styleDic. Saving writes each structure in
 * structureList as a style id plus its occupied cells, and loading rebuilds structures from those
 * entries. UpdateNavMesh turns the cells of the structures on one floor into box sources for
 * NavMesh building.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map.Object;
using UnityEngine;
using UnityEngine.AI;
using FrameworkNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.WorldNs
{
    public class ProcedureStructureSubModule : MapSubModule
    {
        #region 变量
        //所有地块样式
        public Dictionary<long, Zennerix.Map.Object.ProcedureStructureStyle> styleDic = new Dictionary<long, ProcedureStructureStyle>();

        //所有地块应用
        public readonly List<Zennerix.Map.ProcedureStructure> structureList = new List<Zennerix.Map.ProcedureStructure>();
        #endregion

        #region 父类重写

        protected override void OnLoad()
        {
            base.OnLoad();

            config = Zennerix.Map.Object.StructureStyleTable.instance;
            // styleDic is replaced on every load, so styles cached under an earlier config are
            // dropped and loaded again when next requested.
            styleDic = new Dictionary<long, ProcedureStructureStyle>();
            foreach (var structure in config.StructureStylesConfigItems)
            {
                // Uses indexer assignment, so a repeated Id keeps the last config item instead of
                // throwing.
                StructureStylesConfigItems[structure.Id] = structure;
            }
        }

        protected override void OnUnload()
        {
            base.OnUnload();
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);

            // Any exception while building the save data is logged and swallowed, leaving
            // ProcedureStructure_PO holding whatever was added before the failure.
            try
            {
                mapPO.ProcedureStructure_PO = new ProcedureStructurePO();
                mapPO.ProcedureStructure_PO.procedureStructurePOElements = new List<ProcedureStructurePOElement>();

                foreach (var VARIABLE in structureList)
                {
                    ProcedureStructurePOElement point = new ProcedureStructurePOElement();

                    point.styleId = VARIABLE.styleID;
                    point.point = VARIABLE.Occupy;

                    mapPO.ProcedureStructure_PO.procedureStructurePOElements.Add(point);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            var po = mapPO.ProcedureStructure_PO;
            // A save with no structure data loads as an empty list instead of failing.
            if (po == null)
                po = new ProcedureStructurePO();
            foreach (var VARIABLE in po.procedureStructurePOElements)
            {
                var structrue = new Zennerix.Map.ProcedureStructure(VARIABLE.styleId);
                structrue.AddAreaPoints(VARIABLE.point);
                structrue.Refresh();
            }
        }

        public void UpdateNavMesh(List<NavMeshBuildSource> list,int floor)
        {
            foreach (var VARIABLE in structureList)
            {
                // The floor is read from the first occupied cell only, and structures with no
                // cells are skipped because they have no such cell.
                if (VARIABLE.Occupy.Count == 0)
                    continue;
                if (VARIABLE.Occupy[0].y != floor)//非当前楼层的则跳过生成navmesh
                    continue;
                var vectsize = VARIABLE.style.navmeshBound.size;
                var center = VARIABLE.style.navmeshBound.center;
                foreach (Vector3Int pos in VARIABLE.Occupy)
                {
                    // One box per cell: the style's navmesh bound center is added to the cell
                    // before conversion to world space, and rotation and scale come from the map
                    // root so the boxes line up with the rotated grid.
                    list.Add(new NavMeshBuildSource()
                    {
                        area = (int)VARIABLE.style.NavmeshArea,
                        transform = Matrix4x4.TRS(TiledMapTransfrom.GridPosToworldPos(pos + center),
                            Module<MapModule>.Instance.MapRoot.transform.rotation,
                            Module<MapModule>.Instance.MapRoot.transform.lossyScale),
                        shape = NavMeshBuildSourceShape.Box,
                        size = vectsize
                    });
                }
            }
        }
        #endregion

        //地块配置表
        public Zennerix.Map.Object.StructureStyleTable config;

        private Dictionary<long, Zennerix.Map.Object.StructureStyleConfigItem> StructureStylesConfigItems =
            new Dictionary<long, Zennerix.Map.Object.StructureStyleConfigItem>();

        //根据样式ID查询地块样式实例
        public bool TryGetStyle(long styleID, out Zennerix.Map.Object.ProcedureStructureStyle structure)
        {
            // Id 0 means no style and never reaches the cache or the config.
            if (styleID == 0) //样式为空
            {
                structure = null;
                return false;
            }

            if (styleDic.TryGetValue(styleID, out structure)) //字典存在对应样式 
            {
                return true;
            }

            if (StructureStylesConfigItems.TryGetValue(styleID, out var table)) //配置表存在对应样式
            {
                // Only reached on a cache miss, so each style asset is loaded once for as long as
                // styleDic lives.
                structure = Framework.AssetMgr.LoadAsset<Zennerix.Map.Object.ProcedureStructureStyle>(table.AssetPath);

                styleDic[styleID] = structure;
                return true;
            }

            structure = null;
            return false;
        }
    }
}
