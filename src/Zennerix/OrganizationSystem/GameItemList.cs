/*
 * Shows a list of items as one GameItemDataBlock per item under ElementRoot, all in one
 * ToggleGroup. Turning a block's toggle on, or calling SetCurrentSelectItem, records the item in
 * currentSelectItem and raises OnSelectItem. SetData must run before Refresh, because it creates
 * the blocks dictionary that Refresh iterates.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using Extensions = UnityExtensions.Extensions;

namespace Zennerix.OrganizationSystem
{
    public class GameItemList : MonoBehaviour
    {
        protected GameItem currentSelectItem;
        public Action<GameItem> OnSelectItem;
        public Transform ElementRoot;
        public List<GameItem> data;
        public ToggleGroup toggleGroup;
        public Dictionary<GameItem, GameItemDataBlock> blocks;
        public GameItemDataBlock currentSelect;
        public Vector2 Size;

        public virtual void SetData(List<GameItem> data, bool inltSelect)
        {
            this.data = data;
            blocks ??= new Dictionary<GameItem, GameItemDataBlock>();
            Refresh();
            // With inltSelect set and at least one item, the first item is selected after the
            // rebuild.
            if (inltSelect && data.Count > 0)
            {
                SetCurrentSelectItem(data[0]);
            }
        }

        /// <summary>
        /// Destroys every existing block and builds new ones from data. An empty list deactivates
        /// this GameObject.
        /// </summary>
        public void Refresh()
        {
            foreach (var item in blocks)
            {
                DestroyImmediate(item.Value.gameObject);
            }

            if (data.Count == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }

            blocks.Clear();
            foreach (var item in data)
            {
                // The item is copied into a local variable so that each toggle callback captures
                // its own item.
                var curItem = item;
                var block = ObjectTable.GetUIDataInstanceComponment<GameItemDataBlock>("GameItemDataBlock", UILayer.MiddleUI);
                block.SetData(item);
                block.toggle.isOn = false;
                block.toggle.group = toggleGroup;
                block.onToogleOn += () =>
                {
                    currentSelectItem = curItem;
                    OnSelectItem?.Invoke(curItem);
                    currentSelect = block;
                };
                // Blocks are keyed by item, so a duplicate item in data makes Add throw.
                blocks.Add(curItem, block);
                block.transform.SetParent(ElementRoot, false);
                var rectTransform = block.rectTransform();
                rectTransform.sizeDelta = Size;
            }

            // All toggles end up off, so no item is shown as selected until SetCurrentSelectItem
            // or a click turns one on.
            toggleGroup.SetAllTogglesOff(false);
        }

        public virtual void SetCurrentSelectItem(GameItem item)
        {
            // Turns every toggle off first. A null item, or one with no block, therefore leaves
            // nothing selected and currentSelectItem unchanged.
            toggleGroup.SetAllTogglesOff(false);
            if (item == null)
            {
                return;
            }

            if (blocks.ContainsKey(item))
            {
                blocks[item].toggle.isOn = true;
                currentSelectItem = item;
                OnSelectItem?.Invoke(item);
            }
        }
    }
}
