/*
 * Marks the ground around a pillar as a buildable base and flags the existing blocks directly
 * above the cells it occupies. SetBuildableBase(true) runs on init and after a move, and
 * SetBuildableBase(false) runs before a move and on destroy, so the marks follow the pillar.
 * IsLocked refuses removal while some cell in the square has a buildableBase of 1 or less and a
 * building or building site on the layer above it.
 */
using System.Linq;
using FrameworkNs;
using Zennerix.Map;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class FurniturePillar : FurnitureBehaviour
    {

        /// <summary>
        /// This is the half-width of the square of cells affected. A radius of 1 covers the 3x3
        /// cells from -1 to +1 around pos, on the same y.
        /// </summary>
        public int radius = 1;

        public bool canDelete;

        protected override void OnInit()
        {
            SetBuildableBase(true);
        }

        public override void OnFurnitureAfterMove()
        {

            SetBuildableBase(true);
        }

        public override void OnFurnitureBeforeMove()
        {

            SetBuildableBase(false);
        }

        public override void OnFurnitureDestory()
        {
            SetBuildableBase(false);
        }

        private void SetBuildableBase(bool add)
        {
            // The inner loop variable y is used as a z offset, because the offset vector is (x, 0,
            // y).
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    Vector3Int pos = CurrentFurniture.pos + new Vector3Int(x, 0, y);
                    Module<MapModule>.Instance.SetBuildableBase(pos, add);
                }
            }

            // 柱子覆盖位置 若无地板 则生成一个虚空地板
            Vector3Int[] points = CurrentFurniture.GetOccupy().ToArray();
            foreach (var item in points)
            {
                // Cells with no block above them are skipped, so no new block is created here.
                if (Module<MapModule>.Instance.TryGetBlock(item + Vector3Int.up, out var block))
                {
                    // Only blocks that already exist above are marked. On removal the cell's area is
                    // set again, which gives it back the ground it has without the pillar.
                    block.abovePillar = add;
                    block.haveGround = add;
                    if (!add)
                        Module<MapModule>.Instance.SetArea(item + Vector3Int.up, Module<MapModule>.Instance.GetArea(item + Vector3Int.up), true, false);
                }
            }
        }

        public override bool IsLocked(out string reason)
        {
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    Vector3Int pos = CurrentFurniture.pos + new Vector3Int(x, 0, y);
                    // Cells outside the map are ignored rather than read.
                    if (Module<MapModule>.Instance.CheckPointInMap(pos))
                    {
                        var block = Module<MapModule>.Instance.GetBlock(pos);
                        // A value of 1 or less, together with a building or building site one
                        // layer up, makes the pillar locked.
                        if (block.buildableBase <= 1)
                        {
                            // pos is a struct copy, so moving it up one layer only affects the
                            // cell being checked.
                            pos.y += 1;
                            if (Module<MapModule>.Instance.GetBuilding(pos) != null || Module<MapModule>.Instance.GetArea(pos) is BuildingSite)
                            {
                                reason = Framework.I18nMgr.GetText("无法移除承重柱");
                                return true;
                            }
                        }
                    }
                }
            }
            // reason is null whenever the pillar is not locked.
            reason = null;
            return false;
        }
    }
}
