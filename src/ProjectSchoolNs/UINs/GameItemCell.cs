/*
 * Renders one grid cell for an item that may be a GameItem template, an ItemStack or a
 * GameItemInstance, and builds a matching GameItemTips panel when a tip is requested. OnSetData
 * stores the data in current, which GetTipsData later reads. It picks the icon, name, count badge
 * and background colour by the data's runtime type. The background colour follows a fixed
 * priority: contraband, then consumable, then exhibit (for instances only), then other. Data of
 * any other type only hides the core badge and produces no tip.
 */
using System;
using Zennerix;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public partial class GameItemCell : ListViewCell<object>, I_Tipsable
    {
        public Image ItemIcon;
        public TextMeshProUGUI itemName;
        public TextMeshProUGUI countText;
        public Image ItemBG;
        public Image managementCoreIcon;
        /// <summary>
        /// NonSerialized keeps Unity from serializing these delegates, so they can only be set from
        /// code.
        /// </summary>
        [NonSerialized]
        public Action<(GameItemInstance, Vector3)> OnLeftClick;
        [NonSerialized]
        public Action<(GameItemInstance, Vector3)> OnRightClick;
        [NonSerialized]
        public Action<(GameItemInstance, Vector3)> OnRightDelectClick;
        public Button button;
        /// <summary>
        /// The last data passed to OnSetData; GetTipsData chooses its tips form from this value's
        /// type.
        /// </summary>
        private object current;

        public bool Tipsable => true;

        /// <summary>
        /// Set to true every time new data is assigned to the cell.
        /// </summary>
        public bool IsTipsDirty { get; set; }

        private void Awake()
        {
            // Awake runs once per object, so the click listener is added only once even when the
            // cell is reused for other data.
            button.onClick.AddListener(SelectCell);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Removes any GameItemBlock on the same object; Destroy takes effect at the end of the
            // frame, so the component still exists until then.
            if (GetComponent<GameItemBlock>() != null)
            {
                Destroy(GetComponent<GameItemBlock>());
            }
        }

        protected override void OnSetData(object itemData)
        {
            IsTipsDirty = true;
            current = itemData;
            // The management core badge is hidden first, and only the GameItem branch turns it
            // back on.
            managementCoreIcon.transform.parent.gameObject.SetActive(false);
            if (itemData is GameItem gameItem)
            {
                if (gameItem == null)
                {
                    Debug.Log("物品实例空");
                    return;
                }
                if (gameItem.Icon == null)
                {
                    Debug.Log("图标空" + gameItem.DebugNameI18n.Value);
                }
                // A plain GameItem shows no count: both the count text and its parent badge are
                // hidden.
                countText.gameObject.SetActive(false);
                countText.transform.parent.gameObject.SetActive(false);
                ItemIcon.sprite = gameItem.Icon;
                itemName.text = gameItem.GetName();
                if (gameItem.isContraband)
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_contraband;
                }
                else if (IsConsumable(gameItem))
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_value;
                }
                else
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_other;
                }
                // The badge shows only for manager-function items whose first template exists; the
                // Length check keeps an empty array from being indexed.
                if (gameItem.isManagerFunction && gameItem.ManagerFunctionTempletes.Length != 0 && gameItem.ManagerFunctionTempletes[0] != null)
                {
                    managementCoreIcon.sprite = gameItem.ManagerFunctionTempletes[0].icon;
                    managementCoreIcon.transform.parent.gameObject.SetActive(true);
                }
            }
            else if (itemData is ItemStack itemStack)
            {
                // For a stack only the count badge is updated; the icon, name and colour stay as
                // they were.
                if (countText)
                {
                    // A count of 1 hides the badge, 150 shows "99" and 5 shows "5"; 0 or a
                    // negative count also falls to the last branch and is printed as it is.
                    if (itemStack.Count == 1)
                    {
                        countText.transform.parent.gameObject.SetActive(false);
                    }
                    else if (itemStack.Count > 99)
                    {
                        countText.transform.parent.gameObject.SetActive(true);
                        countText.text = "99";
                    }
                    else
                    {
                        countText.transform.parent.gameObject.SetActive(true);
                        countText.text = itemStack.Count.ToString();
                    }
                }
            }
            else if (itemData is GameItemInstance instance)
            {
                // A missing template logs and returns, keeping the icon and name from the previous
                // data.
                if (instance.template == null)
                {
                    Debug.Log("模板空");
                    return;
                }
                if (instance.template.Icon == null)
                {
                    Debug.Log("图标空" + instance.template.DebugNameI18n.Value);
                }
                ItemIcon.sprite = instance.template.Icon;
                itemName.text = instance.template.GetName();
                if (instance.template.isContraband)
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_contraband;
                }
                else if (IsConsumable(instance.template))
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_value;
                }
                else if (IsExhibits(instance))
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_exhibition;
                }
                else
                {
                    ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_other;
                }
            }
        }

        private bool IsExhibits(GameItemInstance instance)
        {
            // An instance counts as an exhibit when its dynamic properties contain a furnitureId
            // key; the key's value is not checked.
            return instance.DynamicProperty.ContainsKey("furnitureId");
        }

        private static bool IsConsumable(GameItem item)
        {
            // A null or empty function list means not consumable; otherwise a single function that
            // destroys the item on use is enough.
            if (item.FuncationOnPresidentBag == null || item.FuncationOnPresidentBag.Length == 0)
            {
                return false;
            }
            foreach (GameItemFuncation funcation in item.FuncationOnPresidentBag)
            {
                if (funcation.DestoryItemOnUse)
                {
                    return true;
                }
            }
            return false;
        }

        public GameObject GetTipsData()
        {
            if (current is GameItem gameItem)
            {
                // Each call creates a new GameItemTips on the middle UI layer and passes it the
                // same object the cell displays.
                GameObject tips = ObjectTable.GetUIDataInstance("GameItemTips", UILayer.MiddleUI);
                tips.GetComponent<GameItemTips>().SetData(gameItem);
                return tips;
            }
            if (current is ItemStack itemStack)
            {
                GameObject tips = ObjectTable.GetUIDataInstance("GameItemTips", UILayer.MiddleUI);
                tips.GetComponent<GameItemTips>().SetData(itemStack);
                return tips;
            }
            if (current is GameItemInstance instance)
            {
                GameObject tips = ObjectTable.GetUIDataInstance("GameItemTips", UILayer.MiddleUI);
                tips.GetComponent<GameItemTips>().SetData(instance);
                return tips;
            }
            // Any other data type returns null instead of a tips object.
            return null;
        }
    }
}
