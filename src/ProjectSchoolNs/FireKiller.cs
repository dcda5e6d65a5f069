/*
 * Furniture behaviour that spawns a held item at the furniture when a fire breaks out nearby and
 * removes it when fires end. OnInit subscribes to the fire module's new-fire and fire-end events;
 * when the furniture is destroyed, the item is removed and both events are unsubscribed. Check
 * returns while the current item is still alive, so a new fire does not add a second one.
 */
using Zennerix;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectSchoolNs
{
    public class FireKiller : FurnitureBehaviour
    {
        public GameItemNs.GameItem itemTemplete;
        public GameItemInstance item;
        /// <summary>
        /// 具有手柄道具
        /// </summary>
        public string holdStyle;
        protected override void OnInit()
        {
            base.OnInit();
            DisasterNs.DisasterModule.Instance.FireModule.OnNewFireHappened += Check;
            DisasterNs.DisasterModule.Instance.FireModule.OnFireEnd += EndBlast;
        }
        void Check()
        {
            if (item != null && !item.IsDestroy)
                return;
            // Fires are searched around the furniture at twice its override service range.
            var count = DisasterNs.DisasterModule.Instance.FireModule.FindFire(CurrentFurniture.GetPosition(), CurrentFurniture.furniture.overrideServiceRange * 2, 0.5f).Count;
            if (count > 0)
            {
                // The new item is attached to this furniture and given the configured hold style.
                item = GameItemNs.GameItemModule.Instance.CreateGameItem(itemTemplete, CurrentFurniture.GetPosition(), 0, true);
                item.AttchFurniture(CurrentFurniture);
                item.SetHoldStyle(holdStyle);
            }
        }
        void EndBlast()
        {
            if (item != null && !item.IsDestroy)
            {
                GameItemNs.GameItemModule.Instance.RemoveGameItem(item);
                item = null;
            }
        }
        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            EndBlast();
            DisasterNs.DisasterModule.Instance.FireModule.OnNewFireHappened -= Check;
            DisasterNs.DisasterModule.Instance.FireModule.OnFireEnd -= EndBlast;
        }

    }
}
