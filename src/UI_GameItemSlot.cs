/*
 * Shows one game item in a slot and lets the player change it. A left click opens a select box, a
 * right click clears the item and reopens the box, and dropping a dragged item sets it. The slot
 * never stores the item itself: it reads the item through the gameItem getter and reports changes
 * through OnGameitemChanged, so the owner must update its data before Refresh reads it. The item
 * list offered in the box comes from a cache filled by getGameItemList in SetData and after each
 * selection. A single static select box is shared by all slots.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// 道具槽
/// </summary>
public class UI_GameItemSlot : CommonUIElement,ICommonUIElementSlot
{
    /// <summary>
    /// Shared by all instances. Disabling any slot closes and clears it, and the box's close event
    /// clears it through RemoveSelectBoxPanel.
    /// </summary>
    static GameItemSelectBox gameitemSelectBox;
    /// <summary>
    /// Exposed through ICommonUIElementSlot.ShowBroadcastWhenCanNotPut.
    /// </summary>
    [SerializeField] private bool showBroadcastWhenCanNotPut = false;
    /// <summary>
    /// FormerlySerializedAs lets values saved under the listed field names load into these fields.
    /// </summary>
    [FormerlySerializedAs("facilityName")] public TextMeshProUGUI itemName;
    [FormerlySerializedAs("facilityIcon")] public Image itemIcon;
    [SerializeField]  private TextMeshProUGUI priceText;
    [SerializeField] private Image TypeImg;
    [SerializeField] private Button facilitySelectBtn;
    [SerializeField] private DragCallBackFrame dragCallBackFrame;
    /// <summary>
    /// If empty, OpenSelectList falls back to "GameItemSelectBox".
    /// </summary>
    [UIPrefabAsset(typeof(GameItemSelectBox))]
    [SerializeField] private string selectBoxPath;
    
    [SerializeField]
    private I18nText selectBoxTitleI18n = new I18nText("选择道具", "选择道具");
    /// <summary>
    /// Returned to the select box through GetGameItems, and replaced whenever RefreshCache runs.
    /// </summary>
    List<GameItemInstance> gameitems = new List<GameItemInstance>();

    public bool hideBox;
    private UIEventAgent uIEventAgent;

    /// <summary>
    /// Clicks arrive through the UIEventAgent on facilitySelectBtn, so that component must be
    /// present before OnEnable subscribes to it.
    /// </summary>
    private void Awake()
    {
        uIEventAgent = facilitySelectBtn.gameObject.GetComponent<UIEventAgent>();
    }

    public void CloseSelectBox()
    {
        if (gameitemSelectBox)
        {
            gameitemSelectBox.Close();
        }
    }

    /// <summary>
    /// Detaches this slot's selection handler from any shared box still open, so a selection
    /// reaches the slot only through the subscription made in OpenSelectList.
    /// </summary>
    void OnEnable()
    {
        CommonUIDragHander.Instance.onBeginDragElement += OnCharacterBeginDrage;
        CommonUIDragHander.Instance.onEndDragElement += OnCharacterEndDrage;
        if (gameitemSelectBox)
        {
            gameitemSelectBox.OnSelectGameItems -= OnSelectGameItem;
        }
        uIEventAgent.onPointerClick += OnClickPanel;
    }

    /// <summary>
    /// Closes the shared box even if another slot opened it. The Unity null check on the drag
    /// handler skips the remaining unsubscribes once that handler has been destroyed.
    /// </summary>
    void OnDisable()
    {
        if (gameitemSelectBox)
        {
            gameitemSelectBox.OnSelectGameItems -= OnSelectGameItem;
            gameitemSelectBox.Close();
            gameitemSelectBox = null;
        }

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

    /// <summary>
    /// Calls the getter on each request; the result is null when no getter has been set.
    /// </summary>
    public override object GetDataObject()
    {
        return gameItem?.Invoke();
    }

    [NonSerialized]
    Func<GameItemInstance> gameItem;
    /// <summary>
    /// The base click handling runs first, and hideBox blocks both opening the box and clearing the
    /// item. On a right click, whether the drop sound plays depends on the getter being set, not on
    /// what it returns. The item is then cleared, the view refreshed and the box reopened.
    /// </summary>
    public void OnClickPanel(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        if (hideBox)
        {
            return;
        }
        //如果是鼠标左键
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OpenSelectList();
        }
        //如果是鼠标右键
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (gameItem != null)
            {
                Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
            }
            PutGameItem(null);
            Refresh();
            OpenSelectList();
        }
    }

    /// <summary>
    /// 设置数据
    /// </summary>
    /// <param name="gameItemList">可选道具列表</param>
    /// <param name="gameItem">当前道具</param>
    /// <param name="OnGameitemChanged">道具改变时的回调</param>
    /// <param name="schoolStoreModule">商店模块</param>
    public void SetData(Func<List<GameItemInstance>> gameItemList, Func<GameItemInstance> gameItem,
        Action<GameItemInstance> OnGameitemChanged, SchoolStoreModule schoolStoreModule)
    {
        getGameItemList = gameItemList;
        this.OnGameitemChanged = OnGameitemChanged;
        this.gameItem = gameItem;
        this.schoolStoreModule = schoolStoreModule;
        RefreshCache();
        Refresh();
    }

    /// <summary>
    /// 设置回调
    /// </summary>
    /// <param name="getGameItemList">可选道具列表</param>
    /// <param name="OnGameitemChanged">道具改变时的回调</param>
    public void SetCallback(Func<List<GameItemInstance>> getGameItemList, Action<GameItemInstance> OnGameitemChanged)
    {
        this.getGameItemList = getGameItemList;
        this.OnGameitemChanged = OnGameitemChanged;
    }

    void RefreshCache()
    {
        gameitems = getGameItemList();
    }
    
    [NonSerialized]
    Func<List<GameItemInstance>> getGameItemList = null;
    /// <summary>
    /// 改变游戏物品发生时
    /// </summary>
    [NonSerialized]
    public Action<GameItemInstance> OnGameitemChanged;
    /// <summary>
    /// Invoked at the start of OpenSelectList, before any box is created or refreshed.
    /// </summary>
    [NonSerialized]
    public Action OnOpenSelectList;
    /// <summary>
    /// When set, it supplies the displayed name and receives the current item, which may be null.
    /// </summary>
    [NonSerialized]
    public Func<GameItemInstance, string> OnGetGameItemName;
    [NonSerialized]
    public Action<GameItemCard, GameItemInstance> OnSetData;
    public GameObject emptyIcon;
    public GameObject IconGroupGo;
    public GameObject moneyIcon;
    /// <summary>
    /// 刷新设施
    /// </summary>
    public void Refresh()
    {
        if (!this)
        {
            return;
        }
        sourcesMark.gameObject.SetActive(false);
        this.itemName.text = GetGameItemName();
        if (itemIcon)
        {
            itemIcon.sprite = GetGameItemIcon();
        }
        var gameitem = this.gameItem?.Invoke();
        if (gameitem != null)
        {
            if (facilitySelectBtn)
            {
                emptyIcon.SetActive(false);
                IconGroupGo.SetActive(true);
                itemName.transform.parent.gameObject.SetActive(true);
                if (priceText)
                {
                    priceText.text = "￥" + Mathf.CeilToInt(gameitem.template.FinalSalesPrice*(schoolStoreModule?.finalPriceFactor??1)).ToString();
                }
                TypeImg.sprite = SpriteTable.GetItemSaleTypeIcon(gameitem.template.type);
                priceText.gameObject.SetActive(true);
                moneyIcon.gameObject.SetActive(true);
                
                sourcesMark.gameObject.SetActive(gameitem.template.sources!=null);
                if (gameitem.template.sources != null)
                {
                    sourcesMark.sprite = gameitem.template.sources.GetIcon;
                }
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


    /// <summary>
    /// A name callback takes priority. Otherwise the template's name is used, and with no item the
    /// localized text for "空" is used.
    /// </summary>
    string GetGameItemName()
    {
        var gameitem = this.gameItem?.Invoke();
        if (OnGetGameItemName != null)
        {
            return OnGetGameItemName(gameitem);
        }

        return gameitem?.template.GetName() ?? Framework.I18nMgr.GetText("空");
    }

    /// <summary>
    /// The Unity object truth test yields null both when there is no item and when the template has
    /// no icon.
    /// </summary>
    Sprite GetGameItemIcon()
    {
        var gameitem = this.gameItem?.Invoke();
        if (!gameitem?.template.Icon)
        {
            return null;
        }

        return gameitem?.template.Icon;
    }

    public Image sourcesMark;

    /// <summary>
    /// 打开选择列表
    /// </summary>
    private void OpenSelectList()
    {
        if (!this)
        {
            return;
        }
        OnOpenSelectList?.Invoke();
        if (!SelectBoxBase.boxDic.ContainsKey(this) || SelectBoxBase.boxDic[this] == null)
        {
            if(string.IsNullOrEmpty(selectBoxPath))
            {
                selectBoxPath = "GameItemSelectBox";
            }
            gameitemSelectBox =
                ObjectTable.GetUIDataInstanceComponment<GameItemSelectBox>(selectBoxPath, UILayer.TopUI);
           

            gameitemSelectBox.OnSetData = InternalSetData;
            gameitemSelectBox.SetData(
                this,
                GetGameItems,
                selectBoxTitleI18n.GetText(),
                schoolStoreModule);
            gameitemSelectBox.GetComponent<AdaptiveRectTransform>()
                .SetTargetByDefault(this.emptyIcon.transform as RectTransform);
            gameitemSelectBox.OnSelectGameItems += OnSelectGameItem;
            if(gameitemSelectBox.OnClose==null)
            {
                gameitemSelectBox.OnClose = new UnityEngine.Events.UnityEvent();
            }
            gameitemSelectBox.OnClose.RemoveListener(RemoveSelectBoxPanel);
            gameitemSelectBox.OnClose.AddListener(RemoveSelectBoxPanel);
            gameitemSelectBox.OpenPanel();
        }
        else
        {
            SelectBoxBase.boxDic[this].RefreshData();
        }
    }

    /// <summary>
    /// Marks as selected the card whose item shares the current item's template. Templates are
    /// compared, not instances, so any instance of the same template counts.
    /// </summary>
    private void InternalSetData(GameItemCard arg1, GameItemInstance arg2)
    {
        var gameItem = this.gameItem?.Invoke();
        if (gameItem != null)
        {
            if (arg2 != null && arg2.template == gameItem.template)
            {
                arg1.OnSelect();
            }
        }
    }

    /// <summary>
    /// Clearing the static field makes the next OpenSelectList create a fresh box.
    /// </summary>
    private static void RemoveSelectBoxPanel()
    {
        gameitemSelectBox = null;
    }

    /// <summary>
    /// Only the first selected item is used, and schoolStoreModule must be set when the list is
    /// non-empty. If the store cannot sell that template, the method returns with the box still
    /// open and the cache unchanged. An empty list still refreshes the cache and closes the box.
    /// </summary>
    private void OnSelectGameItem(List<GameItemInstance> obj)
    {
        if (obj.Count > 0)
        {
            if (!schoolStoreModule.CanSell(obj[0].template))
            {
                return;
            }
            else
            {
                PutGameItem(obj[0]);
            }
        }

        RefreshCache();
        if (gameitemSelectBox!= null)
        {
            gameitemSelectBox.Close();
        }
    }

    /// <summary>
    /// Notifying the owner first lets Refresh read the new value through the getter. An exception
    /// from Refresh is logged, so callers such as OnSelectGameItem still go on to close the box.
    /// </summary>
    void PutGameItem(GameItemInstance gameitem)
    {
        OnGameitemChanged?.Invoke(gameitem);
        try
        {
            Refresh();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

  

    private List<GameItemInstance> GetGameItems()
    {
        return gameitems;
    }

    /// <summary>
    /// Each pass checks the whole list through GetPutable, which judges only the first entry. The
    /// frame therefore gets state 1 exactly when the list is non-empty and its first entry holds a
    /// GameItemInstance, and -1 otherwise, including for an empty list.
    /// </summary>
    void OnCharacterBeginDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter)
    {
        (bool, string) result = (false, "");

        foreach (var item in dragCharacter)
        {
            if (GetPutable(dragCharacter).Item1)
            {
                result.Item1 = true;
                break;
            }
        }

        if (dragCallBackFrame)
        {
            dragCallBackFrame.SetState(result.Item1 ? 1 : -1);
        }
    }

    /// <summary>
    /// Resets the drag frame to state 0 when any drag ends.
    /// </summary>
    void OnCharacterEndDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter)
    {
        if (dragCallBackFrame)
        {
            dragCallBackFrame.SetState(0);
        }
    }

    bool ICommonUIElementSlot.ShowBroadcastWhenCanNotPut => showBroadcastWhenCanNotPut;

    /// <summary>
    /// Only the first content entry is checked. Success returns a label with the template's name,
    /// and failure returns the localized text for "未选择".
    /// </summary>
    public (bool, string) GetPutable(IReadOnlyList<IPutableComponent> contents)
    {
        if (contents.Count > 0)
        {
            var gameitemInstance = contents[0].GetDataObject() as GameItemInstance;
            if (gameitemInstance != null)
            {
                return (true, "指定设施类型：" + gameitemInstance.template.GetName());
            }
        }

        return (false, Framework.I18nMgr.GetText("未选择"));
    }

    /// <summary>
    /// Content that is not a GameItemInstance is ignored, but the view is still refreshed.
    /// </summary>
    void ICommonUIElementSlot.PutData(IPutableComponent contents)
    {
        var gameitemInstance = contents.GetDataObject() as GameItemInstance;
        if (gameitemInstance != null)
        {
            OnGameitemChanged?.Invoke(gameitemInstance);
        }

        Refresh();
    }

    /// <summary>
    /// Set only by SetData; it supplies the price factor and the CanSell check.
    /// </summary>
    private SchoolStoreModule schoolStoreModule;
}
