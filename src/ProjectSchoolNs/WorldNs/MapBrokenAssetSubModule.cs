/*
 * Keeps the lists of broken furniture, broken organizations and hole furniture on the map, and
 * raises a change event when they change. IBreakable.SetBrokenState is the entry point. It flips
 * isBroken and reports to SetBrokenAsset, which updates the lists (and, for furniture, the map
 * block). It also takes a repair balloon from this module's pool or removes it. Changes only set
 * dirty flags; OnUpdate washes each flag and invokes onBrokenListChange, so one frame yields at
 * most two events. The hole list is rebuilt after a hole-type piece is built or removed, and after
 * a map load.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 地图上损坏资产（如设施或家具）的管理子模块
    /// </summary>
    public class MapBrokenAssetSubModule : MapSubModule,IUpdatable
    {
        /// <summary>
        /// Filled only through SetBrokenFurniture. Furniture whose isRoomBroken is set is never
        /// added.
        /// </summary>
        public readonly List<FurnitureInstance>         brokenFurnitures = new List<FurnitureInstance>();
        /// <summary>
        /// Rebuilt wholesale in OnUpdate rather than edited piece by piece.
        /// </summary>
        public readonly List<FurnitureInstance>         holeFurnitures   = new List<FurnitureInstance>();
        /// <summary>
        /// Entries are added without a duplicate check. SetBrokenState's early return keeps this to
        /// one entry per broken organization.
        /// </summary>
        public readonly List<Organization>              brokenOrgs       = new List<Organization>();
        /// <summary>
        /// flag covers the broken lists; holeDirtyFlag requests a rebuild of holeFurnitures.
        /// </summary>
        private readonly DirtyFlag flag = new DirtyFlag();
        private readonly DirtyFlag holeDirtyFlag = new DirtyFlag();

        /// <summary>
        /// Created in OnStart. A SetBrokenState that needs a balloon before then would hit a null
        /// pool.
        /// </summary>
        public ObjectPool<RepairBalloon> repairBalloonPool {get;private set;}
        
        /// <summary>
        /// This type selector is matched against built or removed furniture and used to query all
        /// hole furniture.
        /// </summary>
        public readonly static FurnitureTypeSelectorV2 HoleSelector = new FurnitureTypeSelectorV2(){FurnitureTypeID = 18};
        /// <summary>
        /// 损坏资产列表发生改变的事件
        /// </summary>
        public event Action onBrokenListChange;

        protected override void OnLoad()
        {
            base.OnLoad();
            
            // Subscribed here and removed in OnUnload, before base.OnUnload runs.
            Owner.MapFurnitureSubModule.OnBuildFurniture += OnBuildFurniture;
            Owner.MapFurnitureSubModule.OnFurnitureRemoveV2 += OnRemoveFurniture;
        }


        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            // Marks holes dirty so the first update after a load collects the hole furniture
            // already on the loaded map.
            holeDirtyFlag.SetDirty();
        }

        protected override void OnUnload()
        {
            Owner.MapFurnitureSubModule.OnBuildFurniture -= OnBuildFurniture;
            Owner.MapFurnitureSubModule.OnFurnitureRemoveV2 -= OnRemoveFurniture;
            base.OnUnload();
        }
        private void OnBuildFurniture(FurnitureInstance furnitureInstance)
        {
            // Null instances, and instances without furniture data, are ignored.
            if (furnitureInstance == null || furnitureInstance.furniture == null)
            {
                return;
            }

            // Only hole-type furniture triggers a rebuild; other furniture leaves the hole list as
            // it is.
            if (furnitureInstance.furniture.FurnitureType == HoleSelector)
            {
                holeDirtyFlag.SetDirty();
            }
        }
        
        
        private void OnRemoveFurniture(FurnitureInstance furnitureInstance)
        {
            if (furnitureInstance == null || furnitureInstance.furniture == null)
            {
                return;
            }

            if (furnitureInstance.furniture.FurnitureType == HoleSelector)
            {
                holeDirtyFlag.SetDirty();
            }
        }
        
        protected override void OnStart()
        {
            base.OnStart();
            // The pool factory creates each balloon through the balloon system with no target.
            // SetBrokenState later gives it its target through SetData. The as cast yields null if
            // the created balloon is not a RepairBalloon.
            repairBalloonPool =new ObjectPool<RepairBalloon>(()=>
                Module<UIBalloonSystem>.Instance.CreateUIBalloon(new BalloonParameter(null, float.MaxValue,"RepairBalloon" )) as RepairBalloon);
        }

        /// <summary>
        /// 能否损坏一个家具
        /// </summary>
        /// <returns>是否能够损坏</returns>
        public bool CanBreakSimpleFurniture()
        {
            // Both the disaster module switch and the cap must allow it. With a cap of 3 and 3
            // broken pieces, this returns false.
            return Module<DisasterModule>.Instance.CanBrokenFurniture && brokenFurnitures.Count < Module<DisasterModule>.Instance.Config.MaxBrokenFurnitureCount;
        }
        
        /// <summary>
        /// 能否损坏一个设施
        /// </summary>
        /// <returns>是否能够损坏</returns>
        public bool CanBreakSimpleFacility()
        {
            return Module<DisasterModule>.Instance.CanBrokenFacility && brokenOrgs.Count < Module<DisasterModule>.Instance.Config.MaxBrokenFacilityCount;
        }
        
        /// <summary>
        /// 设置选定的资产损坏状态
        /// </summary>
        /// <param name="breakable">需要设定的参数</param>
        /// <param name="add">是否需要设置为损坏</param>
        public void SetBrokenAsset(IBreakable breakable, bool add)
        {
            // A breakable that is neither furniture nor an organization changes no list, but still
            // sets the dirty flag, so the event fires anyway.
            if (breakable is FurnitureInstance furniture)
            {
                SetBrokenFurniture(furniture, add);
            }
            else if (breakable is Organization org)
            {
                SetBrokenOrg(org, add);
            }

            flag.SetDirty();
        }
        
        private void SetBrokenFurniture(FurnitureInstance furniture, bool add)
        {
            // The map block is updated only when one exists at the furniture's position. The list
            // below is updated either way.
            if (Module<MapModule>.Instance.TryGetBlock(furniture.pos,out var block))
            {
                block.SetBrokenFurniture(furniture, add);
            }

            if (add)
            {
                if (!furniture.isRoomBroken)
                {
                    brokenFurnitures.Add(furniture);
                }
            }
            else
            {
                // Removal is not gated on isRoomBroken, and removing an entry that isn't there
                // does nothing.
                brokenFurnitures.Remove(furniture);
            }
        }
        
        private void SetBrokenOrg(Organization org, bool add)
        {
            if (add)
            {
                brokenOrgs.Add(org);
            }
            else
            {
                brokenOrgs.Remove(org);
            }
        }

        /// <summary>
        /// 移除损坏，不修
        /// </summary>
        /// <param name="furnitureInstance">家具实例</param>
        public void OnFurnitureBrokenWithRoom(FurnitureInstance furnitureInstance)
        {
            // Drops the piece from the list without repairing it. The event is raised only if the
            // piece was listed.
            if (brokenFurnitures.Remove(furnitureInstance))
            {
                flag.SetDirty();
            }
        }

        void IUpdatable.OnUpdate(float dt)
        {
            // Washing before invoking means a handler that changes the lists again marks the flag
            // for the next update instead of being lost.
            if (flag.IsDirty)
            {
                flag.Wash();
                onBrokenListChange?.Invoke();
            }
            
            if (holeDirtyFlag.IsDirty)
            {
                holeDirtyFlag.Wash();
                // Cleared first so the query refills the list from scratch.
                holeFurnitures.Clear();
                Owner.MapFurnitureSubModule.GetFurnitureTypeList(HoleSelector, holeFurnitures);
                // This is the same event as for the broken lists, so listeners cannot tell which
                // list changed.
                onBrokenListChange?.Invoke();
            }
        }
    }

    /// <summary>
    /// 可损坏的物体
    /// </summary>
    public interface IBreakable : I_Selecteable,I_SelectableOctreeAgent, I_FollowableTarget
    {
        /// <summary>
        /// 是否能损坏
        /// </summary>
        bool canBreak { get; }
        /// <summary>
        /// 是否在损坏状态
        /// </summary>
        bool isBroken { get; set; }
        /// <summary>
        /// 修理交互气泡
        /// </summary>
        RepairBalloon repairBalloon { get; set; }
        /// <summary>
        /// 气泡的高度
        /// </summary>
        float balloonHeight => 2f;
        /// <summary>
        /// 获取修理价格
        /// </summary>
        int GetRepairPrice();
        /// <summary>
        /// 手动设置损坏状态
        /// </summary>
        /// <param name="broken">最后需要设置的状态</param>
        void OnSetBrokenState(bool broken);

        /// <summary>
        /// 设置损坏状态
        /// </summary>
        /// <param name="broken">需要设置的损坏状态</param>
        public void SetBrokenState(bool broken)
        {
            // Calls that don't change the state return here, which keeps SetBrokenAsset from
            // adding a second list entry.
            if(isBroken == broken)
                return;
            
            isBroken = broken;
            // The list is updated before OnSetBrokenState runs, so the implementer is already
            // listed when its hook is called.
            Module<MapModule>.Instance.brokenAssetSubModule.SetBrokenAsset(this,broken);
            OnSetBrokenState(broken);
            if (broken)
            {
                // Unity's bool check also treats a destroyed balloon as absent, so a new one is
                // taken from the pool in that case.
                if (!repairBalloon)
                {
                    repairBalloon = Module<MapModule>.Instance.brokenAssetSubModule.repairBalloonPool.TakeOne();
                    repairBalloon.height = balloonHeight;
                    repairBalloon.SetData(new BalloonParameter(this, float.MaxValue,"RepairBalloon" ));
                }
            }
            else
            {
                // ClearBrokenData calls SetBrokenAsset(false) a second time, which does nothing
                // because the entry is already gone. It also removes the balloon.
                this.ClearBrokenData();
            }
            // Runs last, after the flag, the lists and the balloon have all been updated.
            Module<MapModule>.Instance.MapSelecterSubModule.ReselectIfSelect(this);
        }
    }

    public static class  BreakableExtensions
    {
        /// <summary>
        /// 损坏
        /// </summary>
        public static void Break(this IBreakable breakable)
        {
            // Objects that report canBreak false are left untouched.
            if (!breakable.canBreak)
            {
                return;
            }
            breakable.SetBrokenState(true);
        }

        /// <summary>
        /// 修理
        /// </summary>
        public static void Repair(this IBreakable breakable, bool pay = true)
        {
            if (pay)
            {
                // The price is negated, so AddMoney lowers the balance and the floating icon shows
                // a negative amount: a price of 50 gives -50. No affordability check happens here
                // (CanRepair is separate), and pay false repairs for free.
                var cost = -breakable.GetRepairPrice();
                Module<SchoolModule>.Instance.AddMoney(cost, SchoolNs.MoneyUseType.Build);
                SceneIconElementGroup.CreateIconCount("money", cost, breakable, "event:/Receiving/MoneyStudents", ColorPlatteUtil.GetColorByMoneyCount);
            }
                
            breakable.SetBrokenState(false);
        }
        
        /// <summary>
        /// 修理需要的金额是否足够
        /// </summary>
        public static bool CanRepair(this IBreakable breakable)
        {
            // Equal is enough: a price of 100 with 100 money returns true.
            return breakable.GetRepairPrice() <= Module<SchoolModule>.Instance.money;
        }

        /// <summary>
        /// 清除损坏的数据
        /// </summary>
        public static void ClearBrokenData(this IBreakable breakable)
        {
            Module<MapModule>.Instance.brokenAssetSubModule.SetBrokenAsset(breakable,false);
            breakable.RemoveBalloon();
        }

        /// <summary>
        /// 移除气泡
        /// </summary>
        public static void RemoveBalloon(this IBreakable breakable)
        {
            if(breakable.repairBalloon)
            {
                // The field is nulled after destroying, so the next break takes a fresh balloon
                // from the pool.
                breakable.repairBalloon.DestroyBalloon();
                breakable.repairBalloon = null;
            }
        }
    }
}
