/*
 * Balloons shown over world objects during disasters, kept in a pool. The abstract base follows
 * its target every frame, converting world positions to screen space, and shrinks and dims the
 * icon with an up or down arrow when the target is on another floor. DestroyBalloon plays a click
 * tween whose end calls Recycle, or recycles at once when the balloon is inactive. RepairBalloon
 * shows a breakable target's repair price, repairs it on click when the player can afford it, and
 * hides itself while a disaster is in progress.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using ProjectSchoolNs.UINs;

namespace  ProjectSchoolNs.WorldNs
{
    public abstract class DisasterBalloonBase : MessageBalloon, FrameworkNs.PoolNs.IPoolObject
    {
        public GameObject IconGroup;
        public GameObject arrow;
        public TipsBlock tips;
        
        public UnityExtensions.Tween.TweenPlayer showTween;
        public UnityExtensions.Tween.TweenPlayer ClickTween;

        protected abstract string GetNormalTips();
        protected abstract void Recycle();

        /// <summary>
        /// World targets are raised by height and projected through the pixel-perfect camera; UI
        /// targets, or any target when that camera is missing, use the raw position.
        /// </summary>
        protected virtual void RefreshPos()
        {
            pos = target.GetPosition();
            if (!target.IsUIPos && Zennerix.PixelPerfactHelper.mainPixCamera)
            {
                transform.position = Zennerix.PixelPerfactHelper.WorldPosToRealScreenPos((pos + 
                                              UnityEngine.Vector3.up * height));
            }
            else
            {
                transform.position = pos;
            }
        }

        protected void RefreshFloorAndRoom(int floor, Zennerix.Map.Room room)
        {
            // f is the target floor minus the viewed floor, so a target on floor 3 seen from floor
            // 1 gives 2 and shows the up arrow.
            int f = floor - Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor;
            if (f > 0) //上楼
            {
                SetUpfloor();
            }
            else if (f < 0 && room != null && room.roomtype == Zennerix.Map.roomType.inside) //下楼
            {
                SetdownFloor();
            }
            else
            {
                // Also reached for a target below the viewed floor whose room is missing or is not
                // of the inside type, which keeps the normal look.
                SetCurFloor();
            }
        }

        void SetCurFloor()
        {
            IconGroup.transform.localScale = new Vector3(1, 1, 1);
            button.interactable = true;
            arrow.gameObject.SetActive(false);
            IconGroup.GetComponent<CanvasGroup>().alpha = 1;
            tips.OverrideTipsData = GetNormalTips();
        }

        void SetdownFloor()
        {
            // A balloon on another floor can't be clicked; the icon shrinks to 80% with 0.8 alpha,
            // and the arrow is turned 180 degrees to point down.
            button.interactable = false;
            IconGroup.transform.localScale = new Vector3(.8f, .8f, .8f);
            arrow.gameObject.SetActive(true);
            arrow.transform.localRotation = Quaternion.Euler(0, 0, 180);
            IconGroup.GetComponent<CanvasGroup>().alpha = .8f;
            tips.OverrideTipsData = Framework.I18nMgr.GetText("事件在楼下发生，赶快下楼去解决吧！");
        }
        void SetUpfloor()
        {
            button.interactable = false;
            IconGroup.transform.localScale = new Vector3(.8f, .8f, .8f);
            arrow.gameObject.SetActive(true);
            arrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
            IconGroup.GetComponent<CanvasGroup>().alpha = .8f;
            tips.OverrideTipsData = Framework.I18nMgr.GetText("事件在楼上发生，赶快上楼去解决吧！");
        }

        public override void _Update()
        {
            // A recycled balloon has a null target and skips position updates.
            if (target == null) return;
            RefreshPos();
            UpdateBoundaryArrow();
        }

        protected virtual void Awake()
        {
            HideOnClick = false;
            focusOnClick = false;
            // Runs the take setup for the newly created instance.
            OnTake();
            // Recycle is tied to the end of the click tween, which DestroyBalloon starts.
            ClickTween._onForwardArrived.AddListener(Recycle);
        }

        public virtual void OnTake()
        {
            button.interactable = true;
        }

        public virtual void OnRecycle()
        {
            // Clearing the target stops _Update from moving the balloon while it sits in the pool.
            target = null;
            gameObject.SetActive(false);
        }

        public sealed override void DestroyBalloon()
        {
            // An active balloon disables its button to block clicks during the exit tween; an
            // inactive one is recycled right away instead.
            if (gameObject.activeSelf)
            {
                button.interactable = false;
                ClickTween.PlayForwardFromStart();
            }
            else
            {
                Recycle();
            }
        }
    }

    public class RepairBalloon : DisasterBalloonBase
    {
        public GameObject moneyGO;
        public TextMeshProUGUI moneyText;

        public UnityExtensions.Tween.TweenPlayer showMoneyTween;

        /// <summary>
        /// Null when the target is not IBreakable.
        /// </summary>
        IBreakable breakable => target as IBreakable;

        void Show_New()
        {
            gameObject.SetActive(true);
            showTween.PlayForwardFromStart();
        }

        void Hide_New()
        {
            gameObject.SetActive(false);
        }

        protected override string GetNormalTips() => Framework.I18nMgr.GetText("修复");

        protected override void SetData(I_FollowableTarget parent, bool follow, float stayTime, bool useUnscaleMode, string key, string data1, string data2, string data3,
            string audio,
            Color bgColor = default)
        {
            base.SetData(parent, follow, stayTime, useUnscaleMode, key, data1, data2, data3, audio, bgColor);

            // A target that isn't breakable gives price 0, and the money display is hidden for any
            // price of 0 or less.
            var price = breakable?.GetRepairPrice() ?? 0;

            moneyText.text = price.ToString();

            moneyGO.SetActive(price > 0);
        }

        protected override void RefreshPos()
        {
            base.RefreshPos();
            // Furniture uses its own floor and the area at its position, an organization uses its
            // facility room and that room's floor, and any other target counts as floor 0 with no
            // room.
            int floor = 0;
            Zennerix.Map.Room room = null;
            if (target is FurnitureInstance fi)
            {
                floor = fi.floor;
                room = Module<MapModule>.Instance.GetArea(fi.pos) as Zennerix.Map.Room;
            }
            else if (target is Organization org)
            {
                room = org.MapFacility?.Room;
                floor = room?.floor ?? 0;
            }
            RefreshFloorAndRoom(floor, room);
        }

        protected override void Awake()
        {
            base.Awake();
            OnClick = () =>
            {
                if (breakable == null) return;
                // When the repair can't be afforded, the player gets a tip and the broken object
                // is selected instead.
                if (breakable.CanRepair())
                {
                    breakable.Repair(true);
                }
                else
                {
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("资金不足，无法修复"));
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(breakable);
                }
            };
        }

        public override void OnTake()
        {
            // These subscriptions pair with the removals in OnRecycle, so a pooled balloon is not
            // shown again when a disaster ends.
            Module<DisasterModule>.Instance.onDisasterStart += Hide_New;
            Module<DisasterModule>.Instance.onDisasterEnd += Show_New;
            if (Module<DisasterModule>.Instance.isInDisaster)
                Hide_New();
            else
                Show_New();

            // Resets the money tween to its start pose and keeps it from running on its own.
            showMoneyTween.enabled = false;
            showMoneyTween.Sample(0);
        }

        public override void OnRecycle()
        {
            base.OnRecycle();
            Module<DisasterModule>.Instance.onDisasterStart -= Hide_New;
            Module<DisasterModule>.Instance.onDisasterEnd -= Show_New;
        }

        protected override void Recycle()
        {
            // Returns this balloon to the map's repair balloon pool; nothing happens if the map
            // module instance is null.
            Module<MapModule>.Instance?.brokenAssetSubModule.repairBalloonPool.Recycle(this);
        }
    }
}
