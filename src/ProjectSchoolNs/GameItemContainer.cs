/*
 * Shows a list of item stacks in a table UI. SetData stores a provider function and wires the
 * table's count, build and destroy callbacks. The provider is called again on every count or
 * element request, so the table reads the current list each time. Built blocks come from a shared
 * UI template and get the container's click handlers. Drag previews are clones of the dragged
 * block.
 */
using Zennerix.CommonUI;

using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using Zennerix.GameItemSystem;
using Zennerix;

namespace ProjectSchoolNs
{
    public class GameItemContainer : MonoBehaviour,I_Tipsable
    {
        public bool Tipsable => true;

        /// <summary>
        /// This is a provider rather than a snapshot. It is null until SetData runs, and OnEnable
        /// skips the refresh while it is null.
        /// </summary>
        public System.Func<List<ItemStack>> itemList;

        public CommonTableBoxV2 container;

        public System.Action<(GameItem, Vector3)> OnLeftClick;
        public System.Action<(GameItem, Vector3)> OnRightDelectClick;

        public void SetData(System.Func<List<ItemStack>> itemList)
        {
            this. itemList = itemList;
            container.SetData(OnGetTotalElementCount, BuildElement, OnDestoryElememt);
            container.onBuildDragElement = BuildDragElement;
        }

        private CommonUIElement BuildDragElement(ICommonUIElement arg)
        {
            // The table passes a GameItemBlock here. The clone gets its own SetData call with the
            // same item.
            var src = (GameItemBlock)arg;
            var block = Instantiate(src);
            block.SetData(src.currentItem);
            return block;
        }

        private void OnEnable()
        {
            if (itemList == null)
            {
                return;
            }
            Refresh();
        }
        public void Refresh()
        {
            container.RefreshTable(false);
        }

        private CommonUIElement BuildElement(int index)
        {
            var itemBlock = ObjectTable.GetUIDataInstance("GameItemBlock", UILayer.MiddleUI).GetComponent<GameItemBlock>();
            // Handlers are copied when a block is built, so reassigning them later affects only
            // blocks built afterwards.
            itemBlock.OnLeftClick = OnLeftClick;
            itemBlock.OnRightDelectClick = OnRightDelectClick;
            itemBlock.SetData(this.itemList()[index]);
            return itemBlock;
        }

        private IEnumerable OnGetContentCall()
        {
            return itemList();
        }

        private void OnDestoryElememt(ICommonUIElement elemen)
        {
            if (elemen is Component c)
            {
                Helpers.DestroySelf(c.gameObject);
            }
        }

        /// <summary>
        /// 获取总共元素数量
        /// </summary>
        private int OnGetTotalElementCount()
        {
            return itemList().Count;
        }

        public GameObject GetTipsData()
        {
            return null;
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
        }
    }
}
