/*
 * Shows the school bag's items in a GameItemContainer, filtered by the selected tab, and uses an
 * item on left click by running its bag functions. Tab changes and bag-item changes both go
 * through OnSelectChanged. That method refills the shared itemStacks list with
 * GameItemModule.RefreshItemStacks and refreshes the container, which reads the same list through
 * GetCharacterBagItem. The click handler is attached on open and on enable unless blockUse is set,
 * and detached on disable. The bag-change subscription lasts from Awake to OnDestroy.
 */
using Zennerix;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    using FrameworkNs;
    using System.Collections.Generic;
    using System.Linq;

    public class SchoolBagPanel : UIPanelBase
    {
        public GameItemContainer itemContainer;

        private GameItem currentItem;

        /// <summary>
        /// Fetched lazily from the same GameObject by InitTabControl, which adds its listener only
        /// once.
        /// </summary>
        private FrameworkNs.UINs.TabControl tabControl;
        public bool blockUse;
        private bool isDestroy;

        void InitTabControl()
        {
            if (tabControl != null) return;
            tabControl = GetComponent<FrameworkNs.UINs.TabControl>();
            tabControl.OnSelectChanged.AddListener(OnSelectChanged);
        }

        void OnSelectChanged()
        {
            // Does nothing while the panel is closed, so bag changes refresh only an open panel.
            if (!isOpen) return;
            InitTabControl();
            // Tab 0 lists all items, 1 consumables, 2 exhibits and 3 contraband. Any other index
            // skips the refill but still refreshes the container with the previous list.
            switch (tabControl.GetCurrentSelectIndex())
            {
                case 0:
                    Module<GameItemModule>.Instance.RefreshItemStacks(Module<SchoolBagModule>.Instance.SchoolgameItem, this.itemStacks);
                    break;
                case 1:
                    Module<GameItemModule>.Instance.RefreshItemStacks(Module<SchoolBagModule>.Instance.SchoolgameItem, this.itemStacks, IsConsumable);
                    break;
                case 2:
                    Module<GameItemModule>.Instance.RefreshItemStacks(Module<SchoolBagModule>.Instance.SchoolgameItem, this.itemStacks, IsExhibits);
                    break;
                case 3:
                    Module<GameItemModule>.Instance.RefreshItemStacks(Module<SchoolBagModule>.Instance.SchoolgameItem, this.itemStacks, IsContraband);
                    break;
            }

            itemContainer.Refresh();
        }

        private bool IsContraband(GameItemInstance arg)
        {
            return arg.template.isContraband;
        }

        private bool IsExhibits(GameItemInstance arg)
        {
            // An exhibit is any item that carries a "furnitureId" dynamic property.
            return arg.DynamicProperty.ContainsKey("furnitureId");
        }

        /// <summary>
        /// An item counts as consumable if any of its bag functions destroys it on use. A null or
        /// empty function list returns false.
        /// </summary>
        private static bool IsConsumable(GameItemInstance i)
        {
            if (i.template.FuncationOnPresidentBag == null)
            {
                return false;
            }

            if (i.template.FuncationOnPresidentBag.Length == 0)
            {
                return false;
            }

            foreach (var fc in i.template.FuncationOnPresidentBag)
            {
                if (fc.DestoryItemOnUse)
                {
                    return true;
                }
            }

            return false;
        }

        public override void OpenPanel()
        {
            // Opening while already open does nothing, so the container and handlers are not set
            // up twice.
            if (!isOpen)
            {
                base.OpenPanel();
                InitTabControl();
                itemContainer.SetData(GetCharacterBagItem);
                if (!blockUse)
                {
                    // Removing before adding keeps a single subscription, since OnEnable attaches
                    // the same handler.
                    itemContainer.OnLeftClick -= OnClickItemElement;
                    itemContainer.OnLeftClick += OnClickItemElement;
                }

                // If the first tab is already selected, the refresh runs directly; otherwise
                // SelectFirstTab is used to reach the first tab.
                if (tabControl.IsSelectFirst)
                {
                    OnSelectChanged();
                }
                else
                {
                    tabControl.SelectFirstTab();
                }
            }
        }

        public List<ItemStack> GetCharacterBagItem()
        {
            return this.itemStacks;
        }


        protected override void OnEnable()
        {
            base.OnEnable();
            if (itemContainer != null)
            {
                if (!blockUse)
                {
                    itemContainer.OnLeftClick -= OnClickItemElement;
                    itemContainer.OnLeftClick += OnClickItemElement;
                }
            }
        }

        protected override void OnDisable()
        {
            if (itemContainer != null)
            {
                itemContainer.OnLeftClick -= OnClickItemElement;
            }

            base.OnDisable();
        }

        private void Awake()
        {
            // This handler is removed in OnDestroy; while closed, the isOpen guard keeps it inert.
            Module<SchoolBagModule>.Instance.onBagItemChanged += OnSelectChanged;
        }

        protected override void OnDestroy()
        {
            // Set before teardown, so the click handler stops running item functions once
            // destruction has begun.
            isDestroy = true;
            Module<SchoolBagModule>.Instance.onBagItemChanged -= OnSelectChanged;
            base.OnDestroy();
            // OnClose is invoked after the base teardown.
            OnClose?.Invoke();
        }

        private void OnClickItemElement((GameItem item, Vector3 panelpos) inputdata)
        {
            this.currentItem = inputdata.item;

            var anyFunctionInvoked = false;
            // Finds the bag entry whose template is the clicked item. Functions run only if such
            // an entry exists and the item has at least one bag function.
            var instance = Module<SchoolBagModule>.Instance.SchoolgameItem.FirstOrDefault(a =>
                a.template == this.currentItem);
            if (instance != null && this.currentItem.FuncationOnPresidentBag != null &&
                this.currentItem.FuncationOnPresidentBag.Length != 0)
            {
                foreach (var func in this.currentItem.FuncationOnPresidentBag)
                {
                    // Null entries are skipped. isDestroy is checked before each function, so once
                    // the panel is being destroyed the remaining functions do not run.
                    if (func != null && !isDestroy)
                    {
                        func.Click();
                        // Each function gets Click first, then InvokeFunc with the bag instance.
                        func.InvokeFunc(instance);
                        anyFunctionInvoked = true;
                    }
                }
            }

            // The use tip appears once, however many functions ran, with the item name inserted
            // into the colored text.
            if (anyFunctionInvoked)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText(
                    "使用道具",
                    "使用道具： <color=#DC5A5A>{0}", this.currentItem.GetName()));
            }
        }

        /// <summary>
        /// Shared buffer: OnSelectChanged refills it in place and the container reads it through
        /// GetCharacterBagItem.
        /// </summary>
        private List<ItemStack> itemStacks = new List<ItemStack>();
    }
}
