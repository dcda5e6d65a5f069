/*
 * Furniture that adds the grid cells it occupies to the "Bound" list of a procedural renderer
 * obtained for its graph, then refreshes the renderer. Each cell is the furniture position plus
 * the pad offset rotated by its direction. Before a move and on destroy, the same cells are
 * removed. Removal must therefore run while the position and direction still match those used when
 * adding. After a move, the cells are added again at the new place, and the renderer is hidden
 * once no cells remain.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.Procedural;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 程序化家具
    /// </summary>
    public class ProceduralFurniture : FurnitureBehaviour
    {
        public ProceduralGraph graph;

        [System.NonSerialized]
        public ProceduralRenderer render;

        protected override void OnInit()
        {
            base.OnInit();
            SetData();
        }

        public override void OnFurnitureBeforeMove()
        {
            base.OnFurnitureBeforeMove();
            CleanData();
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            SetData();
            // The furniture's own object is hidden after the cells are re-added, while SetData has
            // left the renderer active.
            gameObject.SetActive(false);
        }

        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            CleanData();
        }

        private void SetData()
        {
            render = ProceduralRendererUtility.GetRender(graph);
            // Creates the shared list the first time this renderer property is used.
            if (render.porperty.GetPorperty("Bound") == null)
            {
                render.porperty.SetPorperty("Bound", new List<Vector3Int>());
            }
            var bound = render.porperty["Bound"].GetValue() as List<Vector3Int>;
            foreach (PadBlock item in CurrentFurniture.PlaceableBase.GetPadOccupy(CurrentFurniture.size, CurrentFurniture.dir))
            {
                Vector3Int w = CurrentFurniture.pos +
                DirToolKit.RotateVector3Int(
                        item.Position
                    ,
                    CurrentFurniture.dir);
                bound.Add(w);
            }
            render.gameObject.SetActive(true);
            render.UpdateInstance();
        }

        private void CleanData()
        {
            var bound = render.porperty["Bound"].GetValue() as List<Vector3Int>;
            foreach (PadBlock item in CurrentFurniture.PlaceableBase.GetPadOccupy(CurrentFurniture.size, CurrentFurniture.dir))
            {
                Vector3Int w =
                    CurrentFurniture.pos
                +DirToolKit.RotateVector3Int(
                        item.Position
                    ,
                    CurrentFurniture.dir);
                // List.Remove drops one matching entry, so a cell added by two pieces stays until
                // both have removed it.
                bound.Remove(w);
            }
            if (bound.Count == 0)
            {
                render.gameObject.SetActive(false);
            }
            render.UpdateInstance(true);
        }
    }
}
