/*
 * Displays and edits one game-item slot of a management widget. The owner supplies three delegates
 * through SetData: one returns the candidate list, one returns the current item, and one applies a
 * change. A left click opens a select box shared by all slots. A right click clears the item and
 * then opens the box. Items chosen from the box or dropped by drag must pass
 * ManagementWidget.CheckItemCanSet before OnGameitemChanged runs. An isLock delegate can lock the
 * slot, which hides its content and disables its button. Drag begin and end events switch a
 * highlight frame.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.Management;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UI_ManagementCoreSlot : CommonUIElement, ICommonUIElementSlot
    {
        [SerializeField] private bool showBroadcastWhenCanNotPut = false;
        bool ICommonUIElementSlot.ShowBroadcastWhenCanNotPut => showBroadcastWhenCanNotPut;

        [FormerlySerializedAs("facilityName")] public TextMeshProUGUI itemName;
        [FormerlySerializedAs("facilityIcon")] public Image itemIcon;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private Image TypeImg;
        [SerializeField] private Button facilitySelectBtn;
        [SerializeField] private DragCallBackFrame dragCallBackFrame;
        [SerializeField] private Image managementCoreIcon;
        
        [SerializeField, UIPrefabAsset(typeof(GameItemSelectBox))]
        private string selectBoxPath;

        [NonSerialized]
        private Func<List<GameItemInstance>> getGameItemList;

        [NonSerialized]
        private List<GameItemInstance> gameitems = new List<GameItemInstance>();
        [NonSerialized]
        private Func<GameItemInstance> gameItem;
        [NonSerialized]
        public Action<GameItemInstance> OnGameitemChanged;
        [NonSerialized]
        public Action OnOpenSelectList;
        [NonSerialized]
        public Func<GameItemInstance, string> OnGetGameItemName;
        [NonSerialized]
        public Action<GameItemCard, GameItemInstance> OnSetData;

        [SerializeField]
        private I18nText selectBoxTitleI18n = new I18nText("选择道具", "选择道具");

        public GameObject lockIcon;
        public GameObject emptyIcon;
        public GameObject IconGroupGo;
        public GameObject moneyIcon;
        public bool hideBox = false;

        private UIEventAgent uIEventAgent;

        private ManagementWidget managementWidget;
        public Func<bool> isLock;
        /// <summary>
        /// Without an isLock delegate, the slot counts as unlocked.
        /// </summary>
        private bool IsLocked => isLock != null && isLock();
        public HighlightUIElement hightUIElement;

        private void Awake()
        {
            // OnEnable and OnDisable subscribe through this agent, so it has to be fetched here
            // before they run.
            uIEventAgent = facilitySelectBtn.gameObject.GetComponent<UIEventAgent>();
        }

        public void CloseSelectBox()
        {
            if (gameitemSelectBox)
            {
                gameitemSelectBox.Close();
            }
        }
        
        private void OnEnable()
        {
            CommonUIDragHander.Instance.onBeginDragElement += OnCharacterBeginDrage;
            CommonUIDragHander.Instance.onEndDragElement += OnCharacterEndDrage;
            if (gameitemSelectBox)
            {
                // This slot's selection handler is removed from any open shared box when it is
                // re-enabled. OpenSelectList adds it again.
                gameitemSelectBox.OnSelectGameItems -= OnSelectGameItem;
            }

            //如果没有物品,可以用右键打开,如果有物品的话右键会退下
            uIEventAgent.onPointerClick += OnClickPanel;
        }

        /// <summary>
        /// A single static box is shared by every slot. It is cleared when the box closes and when
        /// any slot is disabled.
        /// </summary>
        private static GameItemSelectBox gameitemSelectBox;

        private void OnDisable()
        {
            // Disabling any slot closes the shared box, even one opened by a different slot.
            if (gameitemSelectBox)
            {
                gameitemSelectBox.OnSelectGameItems -= OnSelectGameItem;
                gameitemSelectBox.Close();
                gameitemSelectBox = null;
            }

            // If the drag handler is already destroyed, the remaining unsubscribes, including the
            // click one, are skipped.
            if (!CommonUIDragHander.Instance)
            {
                return;
            }

            CommonUIDragHander.Instance.onBeginDragElement -= OnCharacterBeginDrage;
            CommonUIDragHander.Instance.onEndDragElement -= OnCharacterEndDrage;
            uIEventAgent.onPointerClick -= OnClickPanel;
        }

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }

        public override object GetDataObject()
        {
            return gameItem?.Invoke();
        }

        /// <summary>
        /// The schoolStoreModule argument is the widget used for CheckItemCanSet and for the select
        /// box. The list is cached before the first Refresh.
        /// </summary>
        public void SetData(Func<List<GameItemInstance>> gameItemList, Func<GameItemInstance> gameItem, Action<GameItemInstance> OnGameitemChanged, ManagementWidget schoolStoreModule)
        {
            this.getGameItemList = gameItemList;
            this.OnGameitemChanged = OnGameitemChanged;
            this.gameItem = gameItem;
            this.managementWidget = schoolStoreModule;

            RefreshCache();
            Refresh();
        }

        public void OnClickPanel(PointerEventData eventData)
        {
            // Refresh turns the button off while the slot is locked, so clicks on a locked slot
            // stop here.
            if (!facilitySelectBtn.interactable)
            {
                return;
            }
            base.OnPointerClick(eventData);
            // With hideBox set, only the base click handling runs and no select box opens.
            if (hideBox)
            {
                return;
            }
            //左键
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OpenSelectList();
            }
            else
            {
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    // The drop sound plays only if an item was present, but null is passed to
                    // OnGameitemChanged either way.
                    if (gameItem?.Invoke() != null)
                    {
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
                    }

                    PutGameItem(null);
                    OpenSelectList();
                }
            }
        }

        /// <summary>
        /// Replaces only the list provider and change callback. It neither re-caches the list nor
        /// refreshes the display.
        /// </summary>
        public void SetCallback(Func<List<GameItemInstance>> getGameItemList, Action<GameItemInstance> OnGameitemChanged)
        {
            this.getGameItemList = getGameItemList;
            this.OnGameitemChanged = OnGameitemChanged;
        }

        private void RefreshCache()
        {
            gameitems = getGameItemList();
        }

        public void Refresh()
        {
            // The name, item icon and core icon are set first, so they are updated even when the
            // slot turns out to be locked.
            itemName.text = GetGameItemName();
            //请求加载
            if (itemIcon)
            {
                itemIcon.sprite = GetGameItemIcon();
            }
            
            managementCoreIcon.sprite = GetManagementCoreIcon();
            // The core icon's parent hides when there is no item, or when the item has no usable
            // manager function.
            managementCoreIcon.transform.parent.gameObject.SetActive(managementCoreIcon.sprite != null);
            
            GameItemInstance gameItem = this.gameItem?.Invoke();

            // A locked slot shows only the lock icon and returns early with its button disabled.
            if (IsLocked)
            {
                lockIcon.SetActive(true);
                emptyIcon.SetActive(false);
                IconGroupGo.SetActive(false);
                itemName.transform.parent.gameObject.SetActive(false);
                priceText.gameObject.SetActive(false);
                moneyIcon.gameObject.SetActive(false);

                facilitySelectBtn.interactable = false;
                return;
            }
            else
            {
                facilitySelectBtn.interactable = true;
            }

            lockIcon.SetActive(false);
            if (gameItem != null)
            {
                if (facilitySelectBtn)
                {
                    emptyIcon.SetActive(false);
                    IconGroupGo.SetActive(true);
                    itemName.transform.parent.gameObject.SetActive(true);
                    TypeImg.sprite = SpriteTable.GetItemSaleTypeIcon(gameItem.template.type);
                    // The price and money icon are hidden in every branch.
                    priceText.gameObject.SetActive(false);
                    moneyIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                if (facilitySelectBtn)
                {
                    emptyIcon.SetActive(true);
                    IconGroupGo.SetActive(false);
                    itemName.transform.parent.gameObject.SetActive(false);
                    priceText.gameObject.SetActive(false);
                    moneyIcon.gameObject.SetActive(false);
                }
            }
        }

        private string GetGameItemName()
        {
            GameItemInstance gameItem = this.gameItem?.Invoke();
            if (OnGetGameItemName != null)
            {
                // An owner-provided name function overrides the default and is called even when
                // the slot is empty.
                return OnGetGameItemName(gameItem);
            }

            return gameItem?.template.GetName() ?? Framework.I18nMgr.GetText("空");
        }

        private Sprite GetGameItemIcon()
        {
            GameItemInstance gameItem = this.gameItem?.Invoke();

            // The Unity object test returns null for a missing item, a missing icon or a destroyed
            // sprite alike.
            if (!gameItem?.template.Icon)
            {
                return null;
            }

            return gameItem?.template.Icon;
        }

        private Sprite GetManagementCoreIcon()
        {
            GameItemInstance gameItem = this.gameItem?.Invoke();
            if (gameItem != null && gameItem.template.isManagerFunction)
            {
                // Only the first manager-function template supplies the icon.
                if (gameItem.template.ManagerFunctionTempletes.Length >= 1 &&
                    gameItem.template.ManagerFunctionTempletes[0] != null)
                {
                    return gameItem.template.ManagerFunctionTempletes[0].icon;
                }
            }

            return null;
        }
        
        private void OpenSelectList()
        {
            // A destroyed component compares to false here, so a late callback does nothing.
            if (!this)
            {
                return;
            }

            OnOpenSelectList?.Invoke();

            // If a box is already registered for this slot in SelectBoxBase.boxDic, it is
            // refreshed instead of a new one being created.
            if (!SelectBoxBase.boxDic.ContainsKey(this) ||
                SelectBoxBase.boxDic[this] == null
                )
            {
                if (string.IsNullOrEmpty(selectBoxPath))
                {
                    // An unset prefab path falls back to the default select box.
                    selectBoxPath = "GameItemSelectBox";
                }

                gameitemSelectBox = ObjectTable.GetUIDataInstanceComponment<GameItemSelectBox>(selectBoxPath,
                    UILayer.TopUI);
                gameitemSelectBox.OnSetData = InternalSetData;
                gameitemSelectBox.SetData(this, GetGameItems, selectBoxTitleI18n.GetText(), managementWidget);
                // The box is positioned against the slot's empty icon.
                gameitemSelectBox.GetComponent<AdaptiveRectTransform>().SetTargetByDefault(emptyIcon.transform as RectTransform);
                gameitemSelectBox.OnSelectGameItems += OnSelectGameItem;
                if (gameitemSelectBox.OnClose == null)
                {
                    gameitemSelectBox.OnClose = new UnityEngine.Events.UnityEvent();
                }
                // Removing before adding keeps the close listener from stacking when OnClose is
                // reused.
                gameitemSelectBox.OnClose.RemoveListener(RemoveSelectBoxPanel);
                gameitemSelectBox.OnClose.AddListener(RemoveSelectBoxPanel);
                gameitemSelectBox.OpenPanel();
            }
            else
            {
                SelectBoxBase.boxDic[this].RefreshData();
            }
        }

        private void InternalSetData(GameItemCard itemView, GameItemInstance gameItem)
        {
            GameItemInstance gameItem1 = this.gameItem?.Invoke();
            // Matching is by template, so any card showing the same item type is marked as
            // selected.
            if (gameItem1 != null && gameItem != null && gameItem.template == gameItem1.template)
            {
                itemView.OnSelect();
            }
        }

        private static void RemoveSelectBoxPanel()
        {
            gameitemSelectBox = null;
        }

        private void OnSelectGameItem(List<GameItemInstance> obj)
        {
            // Only the first chosen item is used. A rejected item returns at once, leaving the box
            // open and the cache stale. An empty selection just re-caches the list and closes the
            // box.
            if (obj.Count > 0)
            {
                if (!managementWidget.CheckItemCanSet(obj[0].template))
                {
                    return;
                }
                PutGameItem(obj[0]);
            }

            // The cache is refreshed after the change, so the next opening of the box sees the
            // updated list.
            RefreshCache();
            if (gameitemSelectBox != null)
            {
                gameitemSelectBox.Close();
            }
        }

        private void PutGameItem(GameItemInstance gameitem)
        {
            // This only notifies the owner. It does not call Refresh itself.
            OnGameitemChanged?.Invoke(gameitem);
        }

        private List<GameItemInstance> GetGameItems()
        {
            return gameitems;
        }

        #region Drag

        private void OnCharacterBeginDrage(Component ParentPanel,
            IReadOnlyList<IPutableComponent> dragCharacter)
        {
            (bool, string) putable = (false, "");

            foreach (var temp in dragCharacter)
            {
                // GetPutable inspects only the first dragged element, so that element alone
                // decides the frame state.
                if (GetPutable(dragCharacter).Item1)
                {
                    putable.Item1 = true;
                    break;
                }
            }

            if (dragCallBackFrame)
            {
                // 1 marks an acceptable drag and -1 an unacceptable one. The end of the drag
                // resets the frame to 0.
                dragCallBackFrame.SetState(putable.Item1 ? 1 : -1);
            }
        }

        private void OnCharacterEndDrage(Component ParentPanel,
            IReadOnlyList<IPutableComponent> dragCharacter)
        {
            if (dragCallBackFrame)
            {
                dragCallBackFrame.SetState(0);
            }
        }

        public (bool, string) GetPutable(IReadOnlyList<IPutableComponent> contents)
        {
            // A locked slot or an empty drag returns the translated "未选择" message. The success
            // message is built without translation.
            if (contents.Count > 0 && !IsLocked)
            {
                // Any GameItemInstance is accepted here; the widget check runs on selection from
                // the list and when the item is put.
                var cc = contents[0].GetDataObject() as GameItemInstance;
                if (cc != null)
                {
                    return (true, "指定设施类型：" + cc.template.GetName());
                }
            }

            return (false, Framework.I18nMgr.GetText("未选择"));
        }

        void ICommonUIElementSlot.PutData(IPutableComponent contents)
        {
            var cc = contents.GetDataObject() as GameItemInstance;
            // A drop is applied only if the slot is unlocked and the widget accepts the template.
            // Refresh runs either way.
            if (cc != null && !IsLocked && managementWidget.CheckItemCanSet(cc.template))
            {
                //重定向类型
                OnGameitemChanged?.Invoke(cc);
            }

            Refresh();
        }

        #endregion
    }
}
