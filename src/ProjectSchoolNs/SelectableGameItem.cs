/*
 * Makes a game item selectable on the map. It registers for updates while visible and keeps its
 * bounds in the map collider, so pointer queries can find it. It also draws the selection and
 * hover boxes and can send the item to the school bag when selected. Bounds are a cube of edge
 * length size, centred on the item's map-local position. OnUpdate refreshes the collider and any
 * active boxes at most once per updateLimit seconds of unscaled time, and only after the item has
 * moved. The isSelect and isOver flags decide which boxes follow the item.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 记录一些基础的东西， 方便大学校代码的兼容性，减少和lanka的通讯成本
    /// </summary>
    public class SelectableGameItem : GameItemBehaviour, WorldNs.I_Selecteable, I_SelectableOctreeAgent, IUpdatable, I_FollowableTarget
    {
        /// <summary>
        /// Minimum unscaled seconds between position-driven refreshes in OnUpdate.
        /// </summary>
        public float updateLimit = 0.5f;
        public float size;
        public bool PutOnSchoolBagWhenSelect;
        public bool autoSelectOnNoAttachAndVisable;
        /// <summary>
        /// Last position used for a refresh; also the fallback follow position when the item is
        /// gone.
        /// </summary>
        Vector3 tempPos;
        float lastUpdateTime = 0;
        bool isOver;
        bool isSelect;
        public override void OnVisable()
        {
            base.OnVisable();
            // Registers for OnUpdate while visible; OnUnVisable and OnDestory unregister.
            Singleton<UpdatableManager>.Instance.Register(this);
            ResetCollider();
            // Items flagged for auto-select are selected as soon as they become visible while not
            // attached.
            if (autoSelectOnNoAttachAndVisable && item.isNoAttach)
            {
                Select();
            }

        }

        public override void OnUnVisable()
        {
            base.OnUnVisable();
            Singleton<UpdatableManager>.Instance.Unregister(this);
            ResetCollider();
        }

        public void OnUpdate(float dt)
        {
            if (item == null)
            {
                return;
            }

            var p = item.GetPosition();
            // Both the position and the time checks must pass. With the 0.5 default, a steadily
            // moving item refreshes at most twice a second. A move inside the window is picked up
            // on a later frame, because tempPos is not updated until then.
            if (tempPos != p && Time.unscaledTime - lastUpdateTime > updateLimit)
            {
                lastUpdateTime = Time.unscaledTime;
                tempPos = p;
                ResetCollider();
                if (isSelect)
                {

                    var bounds = this.GetBounds();

                    var selectBox = GlobalToolsModule.instance.SelectBox;
                    selectBox.gameObject.SetActive(true);
                    selectBox.SetParent(Module<MapModule>.Instance.MapRootTrans);
                    // Puts the box at the minimum corner of the bounds, rotates it 45 degrees
                    // around the vertical axis and scales it to the bounds' size.
                    selectBox.localPosition = bounds.center - bounds.size / 2;
                    selectBox.rotation = Quaternion.Euler(0, 45, 0);
                    selectBox.localScale = bounds.size;
                }
                if (isOver)
                {
                    var bounds = this.GetBounds();

                    var selectBox = GlobalToolsModule.instance.OverBox;
                    selectBox.gameObject.SetActive(true);
                    selectBox.SetParent(Module<MapModule>.Instance.MapRootTrans);
                    selectBox.localPosition = bounds.center - bounds.size / 2;
                    selectBox.rotation = Quaternion.Euler(0, 45, 0);
                    selectBox.localScale = bounds.size;
                }
            }
        }


        public override void OnDestory()
        {
            base.OnDestory();
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(this.ResetCollider);
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }

        public void ResetCollider()
        {
            // A visible item is added to the map collider with its current bounds, and any other
            // item is removed from it. Both paths are skipped when the map module or its collider
            // is absent.
            if (this.item != null && this.item.Visable)
            {
                if (Module<MapModule>.Instance?.MapCollider != null)
                {
                    Module<MapModule>.Instance.MapCollider.AddSimple(this, this.GetBounds());
                }
            }
            else
            {
                if (Module<MapModule>.Instance?.MapCollider != null)
                {
                    Module<MapModule>.Instance.MapCollider.RemoveSimple(this);
                }
            }
        }

        public MapLayer SelectedType => MapLayer.GameItem;

        public void Select()
        {
            // The flag is set before the null check, so the selected state holds even without an
            // item.
            isSelect = true;
            if (item == null)
            {
                return;
            }

            {
                var bounds = this.GetBounds();

                var selectBox = GlobalToolsModule.instance.SelectBox;
                selectBox.gameObject.SetActive(true);
                selectBox.SetParent(Module<MapModule>.Instance.MapRootTrans);
                selectBox.localPosition = bounds.center - bounds.size / 2;
                selectBox.rotation = Quaternion.Euler(0, 45, 0);
                selectBox.localScale = bounds.size;
            }

            GlobalToolsModule.instance.SetSelectBoundColor(new Color(0, 1f, 0, 0.3f));

            if (PutOnSchoolBagWhenSelect)
            {
                // Hides the item and wraps it in a one-item pack for the fly icon shown at its
                // screen position. The item reaches the bag only in the icon's onDestroy callback.
                item.isVisable = false;
                GameItemPack gameItemPack = new GameItemPack();
                gameItemPack.items.Add(item);
                var flyIcon = Zennerix.ObjectTable.GetUIDataInstanceComponment<PickItemFlyIcon>("PickItemFlyIcon", UINs.UILayer.MiddleUI);
                flyIcon.SetData(gameItemPack);
                flyIcon.transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(item.GetPosition());
                flyIcon.onDestroy += () =>
                {
                    Module<SchoolBagModule>.Instance.PickupItem(item);
                };

            }
        }

        public void DeSelect()
        {
            isSelect = false;
            Module<MapModule>.Instance.MapFurnitureSubModule.HideSelectBox();
        }

        public void OnOverTarget()
        {
            // Destroyed items get no hover box.
            if (item.IsDestroy) { return; }
            isOver = true;
            // While selected, only the flag is set; the hover box is not drawn over the selection.
            if (!isSelect)
            {
                var bounds = this.GetBounds();

                var selectBox = GlobalToolsModule.instance.OverBox;
                selectBox.gameObject.SetActive(true);
                selectBox.SetParent(Module<MapModule>.Instance.MapRootTrans);
                selectBox.localPosition = bounds.center - bounds.size / 2;
                selectBox.rotation = Quaternion.Euler(0, 45, 0);
                selectBox.localScale = bounds.size;

                GlobalToolsModule.instance.SetOverBoundColor(new Color(1, 1, 1, 0.2f));
            }
        }

        public void OnLeaveOverTarget()
        {
            isOver = false;
            Module<MapModule>.Instance.MapFurnitureSubModule.HideOverBound();

        }

        Vector3 I_FollowableTarget.GetPosition()
        {
            // Falls back to the last cached position when the item is null.
            return item?.GetPosition() ?? tempPos;
        }

        public void Focus(float speed = 0.1f)
        {
            var pos = item.GetPosition();
            Module<CameraModule>.Instance.MainControl.MoveTo(pos, true, 0.1f);
        }

        public void DebugMode(bool mode)
        {
          
        }

        public bool GetDebug()
        {
            return false;
        }


        public bool CanDrag { get; }

        public void BeginDrag(Vector3 screenPos)
        {
           
        }

        public void Draging(Vector3 screenPos)
        {
           
        }

        public void EndDrag(Vector3 screenPos)
        {
           
        }

        public Bounds GetBounds()
        {
            // Converts the world position to tiled-map local space. With size 2, the bounds extend
            // 1 unit from the centre on each axis.
            return new Bounds(TiledMapTransfrom.WorldPosToLocalPos(this.item.GetPosition()), Vector3.one * this.size);
        }
    }

}
