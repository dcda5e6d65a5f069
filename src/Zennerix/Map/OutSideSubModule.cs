/*
 * Picks the outside prefab that surrounds the map, instantiates it under the map root and adds its
 * nav mesh surface to the map root's surfaces for pathfinding. OnLoad must run before
 * OnLoadFromMapPO, which resolves the prefab name from save data, then the game mode's map config,
 * then a hard-coded default.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Zennerix.Map
{
    public class OutSideSubModule : MapSubModule
    {
        public Dictionary<string, MapOutSide> MapOutSideDic = new Dictionary<string, MapOutSide>();
        public string outsideName;
        public MapOutSide outside;
        public Transform outsideTrans;

        public OutSizeSubModuleConfig config;

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<OutSizeSubModuleConfig>();

            // Clearing first keeps a reload from holding stale entries; a duplicate GameObject
            // name overwrites the earlier prefab, so the last one in the config list wins.
            MapOutSideDic.Clear();
            foreach (var ins in config.MapOutSides)
            {
                if (ins == null)
                {
                    continue;
                }

                MapOutSideDic[ins.gameObject.name] = ins;
            }
        }

        public MapOutSide GetTemplateOutside()
        {
            // Tries the current name, then the hard-coded default; returns null if neither prefab
            // was configured.
            if (MapOutSideDic.TryGetValue(outsideName, out var outside))
                return outside;
            if (MapOutSideDic.TryGetValue("地图外围_樱花镇", out outside))
                return outside;
            
            return null;
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            if (string.IsNullOrEmpty(mapPO.outSide_PO.OutSideName))
            {
                outsideName = Module<GameModeModule>.Instance.MapConfig.OutsidePrefab.name;
                if (string.IsNullOrEmpty(outsideName))
                {
                    outsideName = "地图外围_樱花镇";
                }
            }
            else
            {
                outsideName = mapPO.outSide_PO.OutSideName;
            }

            var t = GetTemplateOutside();
            outside = UnityEngine.Object.Instantiate(t);
            outsideTrans = outside.transform;
            outside.transform.SetParent(Owner.MapRootTrans, false);

            //添加到寻路表面上 使用寻路
            Owner.MapRoot.NavMeshSurfaces.Add(outside.navMeshSurface);
            Owner.MapRoot.Inlt();
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            // The outside record is reset before saving, so editor saves leave the name empty and
            // the next load takes the name from the game mode's map config again.
            mapPO.outSide_PO = default;
            if (!mapPO.IsEditorPO)
            {
                mapPO.outSide_PO.OutSideName = outsideName;
            }
        }
    }
}
