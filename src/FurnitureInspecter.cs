/*
 * Shows the details of one selected furniture instance in an inspector panel: name, description,
 * icon, a quality or level badge, service and seat blocks, positive organization-property bonuses,
 * a brightness bonus, one widget per behaviour, club training effects and courts, and a live state
 * label. SetTarget turns the target into a furniture instance, rebuilds the panel through SetData,
 * then fills in the owner text. SetData moves the OnStateChange subscription from the previous
 * instance to the new one so that RefreshState keeps the label current, and OnHide removes it. The
 * previous and next buttons step through furniture in the same room, or of the same type, and
 * select and focus the neighbour through the map modules.
 */
using FrameworkNs;
using static FrameworkNs.Framework;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.PoolNs;
using Helpers2;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs.UINs;
using Object = UnityEngine.Object;

public class FurnitureInspecter : UIPanelBase, IObjectInspector
{
    public TextMeshProUGUI FurnitureNameTex;
    public TextMeshProUGUI FurnitureInfoTex;
    public TextMeshProUGUI FurnitureInfoTitle;
    public TextMeshProUGUI FurnitureOwner;
    public Image FurnitureIcon;
    public Image LevelBG;
    public TMP_Text Leveltxt;

    [SerializeField] private SimpleContentUI elementPrefab;
    [SerializeField] private Transform widgetRoot;
    [SerializeField] private Transform elementRoot;
    /// <summary>
    /// Created lazily in SetData with CreateElement as its factory, so each bonus entry is
    /// instantiated from elementPrefab under elementRoot.
    /// </summary>
    private SimpleElementContainer<SimpleContentUI> elementContainer;
    [SerializeField] private FurnitureServiceBlock serviceBlock;
    [SerializeField] private FurnitureSeatBlock seatBlock;
    [SerializeField] private FurnitureBuildToolUIWidget furnitureBuildToolUIWidget;
    [SerializeField] private Button Focous_btn;
    public Transform ClubEffectRoot;
    public Button Close_btn;
    private Action onClickClose;
    public TextMeshProUGUI stateTex;
    
    /// <summary>
    /// Behaviour widgets keyed by the type from GetUIWidget. Each type is instantiated once and
    /// reused, and all of them are hidden at the start of every SetData.
    /// </summary>
    private Dictionary<Type, FurnitureBehaviourUI> furnitureWidgetTemp;

    public GameObject mainContent;
    public GameObject brokenWidget;

    /// <summary>
    /// The instance now on display. SetData, OnHide, RefreshState, Focous and the previous/next
    /// buttons all read it.
    /// </summary>
    private FurnitureInstance currentFurnitureInstance;

    [SerializeField] private Button lastCharacter;
    [SerializeField] private Button nextCharacter;

    private void Awake()
    {
        if (Focous_btn)
        {
            // Only the focus button has its old listeners cleared, so Focous is its only handler;
            // the other buttons add theirs on top of any existing ones.
            Focous_btn.onClick.RemoveAllListeners();
            Focous_btn.onClick.AddListener(Focous);
        }

        if (Close_btn)
        {
            Close_btn.onClick.AddListener(OnClickClose);
        }

        if (furnitureWidgetTemp == null)
        {
            furnitureWidgetTemp ??= new Dictionary<Type, FurnitureBehaviourUI>();
        }
        
        if (lastCharacter)
        {
            lastCharacter.onClick.AddListener(ChangeLastCharacter);
        }
        if (nextCharacter)
        {
            nextCharacter.onClick.AddListener(ChangeNextCharacter);
        }
    }

    private void ChangeLastCharacter()
    {
        // The pooled list goes back to the pool when this scope ends.
        using (CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var allCoor))
        {
            // With a Room owner, the cycle runs over a copy of that room's furniture. Otherwise
            // all map furniture of the same FurnitureType is written into the pooled list.
            if (currentFurnitureInstance.Owner != null && currentFurnitureInstance.Owner is Room room)
            {
                allCoor = room.FurnitureInstances.ToList() ;
            }
            else
            {
                Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeList(currentFurnitureInstance.furniture.FurnitureType, allCoor);
            }
            
            if (allCoor.Count <= 0)
                return;
            
            // IndexOf gives -1 when the current instance is absent. Example with 5 items: index 0
            // becomes -1 and wraps to 4, and a missing instance (-1 becomes -2) also lands on the
            // last item, 4.
            var index = allCoor.IndexOf(currentFurnitureInstance);
            index--;
            if (index < 0)
            {
                index = allCoor.Count - 1;
            }
            
            // Selection and the 0.1 focus both run inside the lock scope, which is disposed after
            // both calls.
            using (new ObjectInspectorLockFocusScope())
            {
                var target = allCoor[index];
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(target);
                target.Focus(0.1f);
            }
        }
    }
    private void ChangeNextCharacter()
    {
        using (CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var allCoor))
        {
            if (currentFurnitureInstance.Owner != null && currentFurnitureInstance.Owner is Room room)
            {
                allCoor = room.FurnitureInstances.ToList() ;
            }
            else
            {
                Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeList(currentFurnitureInstance.furniture.FurnitureType, allCoor);
            }
          
            if (allCoor.Count <= 0)
                return;

            var index = allCoor.IndexOf(currentFurnitureInstance);
            // Example with 3 items: index 2 becomes 3 and wraps to 0. A missing instance (-1
            // becomes 0) starts at the first item.
            index++;
            if (index >= allCoor.Count)
            {
                index = 0;
            }
            
            using (new ObjectInspectorLockFocusScope())
            {
                var target = allCoor[index];
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(target);
                target.Focus(0.1f);
            }
        }
    }
    

    private void OnClickClose()
    {
        onClickClose?.Invoke();
    }

    /// <summary>
    /// A null callback also makes the close button non-interactable, so a panel without a close
    /// handler cannot be dismissed from it.
    /// </summary>
    void IObjectInspector.SetCloseCallback(Action onClickClose)
    {
        this.onClickClose = onClickClose;
        if (Close_btn)
        {
            Close_btn.interactable =  onClickClose != null;
        }
    }


    /// <summary>
    /// Furnitureinstance must be non-null, because it is dereferenced right after the old
    /// subscription is dropped. The previous instance is unsubscribed before the field is
    /// overwritten.
    /// </summary>
    public void SetData(FurnitureInstance Furnitureinstance)
    {
        // Unsubscribe from the previous target
        if (currentFurnitureInstance != null)
        {
            currentFurnitureInstance.OnStateChange -= RefreshState;
        }
        currentFurnitureInstance = Furnitureinstance;
        
        PlaceableBase Data = Furnitureinstance.PlaceableBase;
        FurnitureNameTex.text = Data.GetFurnitureName();
        FurnitureInfoTex.text = Data.GetComments();
        FurnitureIcon.sprite = Data.icon;

        bool showMoodBlock = false;
        
        // Furniture with an organization-property override shows a quality rank derived from its
        // quality. All other furniture shows its template level.
        if (Furnitureinstance.PlaceableBase.organizationPorpertyOverwride != null)
        {
            LevelRank levelRank = GameMathTools.GetLevelRank(Furnitureinstance.quality);
            FurnitureInfoTitle.text = I18nMgr.GetText("作品质量", "质量");
            Leveltxt.text = TextTable.QualityLevelRankText(levelRank);
            LevelBG.color = ColorPlatteUtil.GetLevelRankColor(levelRank);
        }
        else
        {
            Leveltxt.text = I18nMgr.GetFormartText("等级：样式1", "{0}级", Data.Level);
            LevelBG.color = ColorPlatteUtil.GetFurnitureLevelColor(Data.Level);
            FurnitureInfoTitle.text = I18nMgr.GetText("家具等级", "等级");
        }

        if (furnitureBuildToolUIWidget)
        {
            furnitureBuildToolUIWidget.SetData(Furnitureinstance);
        }

        serviceBlock.SetData(Furnitureinstance.furniture);
        seatBlock.SetData(Furnitureinstance.furniture, (Furnitureinstance.Owner as Room)?.facility?.organization,Furnitureinstance);
        // Each block's parent follows the active state the block chose in its own SetData, so a
        // block that hides itself also hides its container.
        serviceBlock.transform.parent.gameObject.SetActive(serviceBlock.gameObject.activeSelf);
        seatBlock.transform.parent.gameObject.SetActive(seatBlock.gameObject.activeSelf);

        elementContainer ??= new SimpleElementContainer<SimpleContentUI>(CreateElement);
        // Elements are taken from this scope through TakeOne, and the scope is disposed when the
        // method returns.
        using var scope = elementContainer.InitVisibleElementByScope();
        showMoodBlock = false;
        OrganizationPorperty orgPrpperty = Furnitureinstance.GetOrganizationPorperty();
        foreach (var (type, icon) in Singleton<GameAssetManager>.Instance.OrganizationPorpertyTypeSpriteDict)
        {
            var value = orgPrpperty[type];
            // Only clearly positive values get an entry; negative values and values near zero are
            // skipped. Values are truncated: 2.7 shows "+2", and 0.5 shows "+0".
            if(value < 0 || Mathf.Approximately( value ,0f))
                continue;
            var section = scope.TakeOne(true);
            section.SetData( (value > 0 ? "+" : "") + ((int)value).ToString(), icon);
            showMoodBlock = true;
        }


        // Brightness is scaled by 100 and truncated, so 0.157 shows "+15".
        if (Furnitureinstance.furniture.AugmentBright > 0)
        {
            var section = scope.TakeOne(true);
            section.SetData($"+{(int)(Furnitureinstance.furniture.AugmentBright * 100f)}",SpriteTable.GetSprite("I_Common_icon_EnviroLight_00"));
            section.gameObject.SetActive(true);
            showMoodBlock = true;
        }
        elementRoot.gameObject.SetActive(showMoodBlock);
        if (furnitureWidgetTemp == null )
        {
            furnitureWidgetTemp = new Dictionary<Type, FurnitureBehaviourUI>();
        }
        bool showBehaviourUIRoot = false;
        // Hiding every cached widget first leaves only the current behaviours' widgets visible.
        foreach (var pair in furnitureWidgetTemp)
        {
            pair.Value.gameObject.SetActive(false);
        }
        
        if (currentFurnitureInstance.behaviourList != null)
        {
            foreach (var behaviour in currentFurnitureInstance.behaviourList)
            {
                var uiType = behaviour.GetUIWidget();
                if (uiType != null)
                {
                    if (!furnitureWidgetTemp.ContainsKey(uiType))
                    {
                        // Widgets are looked up by the type's name on the MiddleUI layer, then
                        // reparented under widgetRoot with their scale reset to one.
                        var widget = ObjectTable.GetUIDataInstanceComponment<FurnitureBehaviourUI>(uiType.Name, UILayer.MiddleUI);
                        widget.transform.SetParent(widgetRoot);
                        widget.transform.localScale = Vector3.one;
                        furnitureWidgetTemp[uiType] = widget;
                    }
                    furnitureWidgetTemp[uiType].gameObject.SetActive(true);
                    furnitureWidgetTemp[uiType].SetData(behaviour);
                    showBehaviourUIRoot = true;
                }
            }
        }
        widgetRoot.gameObject.SetActive(showBehaviourUIRoot);
        
        
        // Club entries are destroyed and rebuilt on every call, not pooled like the bonus
        // elements.
        Helpers.DestroyAllChild(ClubEffectRoot);
        // Each court template gives one entry, and only when its club exists and its organization
        // template is an Organization.
        if (Module<ClubModule>.Instance.TryGetClubCourtConfigsByFurnitureTemplate(currentFurnitureInstance.TempleteId, out var courtTemplates))
        {
            foreach (var courtTemplate in courtTemplates)
            {
                if(Module<ClubModule>.Instance.TryGetClub(courtTemplate.ClubId, out var club))
                {
                    if(Module<OrganizationModule>.Instance.GetOrganizationTemplete(club.ClubConfig.OrgTemplateId) is not Organization org)
                        continue;
                    
                    var orgName = org.GetOrganizationTemplateName();
                    var item = ObjectTable.GetUIDataInstanceComponment<SimpleContentUI>("FurniturEffectBlock", UILayer.MiddleUI, ClubEffectRoot);
                    item.SetData(
                        I18nMgr.GetFormartText("{0} 训练效果 +{1}",
                        "{0} 训练效果 +{1}",
                        orgName,
                        courtTemplate.AbilityTrainEffect.Percent()));
                    item.Icon.sprite = org.GetIcon(true);
                    item.Text.horizontalAlignment = HorizontalAlignmentOptions.Left;
                    item.gameObject.SetActive(true);
                }
            }
        }
        
        // Each court linked to this instance id gets its own court widget.
        if (Module<ClubModule>.Instance.TryGetClubCourtsByFurnitureId(currentFurnitureInstance.InstanceId, out var courts))
        {
            foreach (var court in courts)
            {
                var item = ObjectTable.GetUIDataInstanceComponment<ClubCourtWidgetUI>("ClubCourtWidgetUI", UILayer.MiddleUI, ClubEffectRoot);
                item.gameObject.SetActive(true);
                item.SetData(court);
            }
        }
        // 先退订，再绑定，避免重复绑定
        Furnitureinstance.OnStateChange -= RefreshState;
        Furnitureinstance.OnStateChange += RefreshState;
        // Called right away so the label shows the current state without waiting for the next
        // event.
        RefreshState();
        var isBroken = Furnitureinstance.isBroken;
        // A broken instance swaps the main content for the broken widget.
        mainContent.gameObject.SetActive(!isBroken);
        brokenWidget.gameObject.SetActive(isBroken);
    }

    public void OnShow()
    {
    }

    public void OnHide()
    {
        // The field keeps its value, so a later SetData unsubscribes it again, which is harmless.
        if (currentFurnitureInstance != null)
        {
            currentFurnitureInstance.OnStateChange -= RefreshState;
        }
    }

    /// <summary>
    /// Only a FurnitureInstance or a ProcedureStructure's agent are recognised. The result must be
    /// non-null, since both SetData and the owner switch read it.
    /// </summary>
    public void SetTarget(object target)
    {
        FurnitureInstance data = null;
        if (target is FurnitureInstance furnitureInstance)
        {
            data = furnitureInstance;
        }
        else if (target is ProcedureStructure furnitureProcedure)
        {
            data = furnitureProcedure.agent;
        }

        SetData(data);
        // A room on a building pad shows its parent building's name, and any other room shows its
        // facility's organization name, which may be null. A Building owner shows its own name,
        // and any other owner shows a localized fallback.
        FurnitureOwner.text = data.Owner switch
        {
            Room room => room.isBuildingPad ? room.ParientBuilding.GetName() : room.facility?.organization?.GetName(),
            Building building => building.GetName(),
            _ => I18nMgr.GetText("无所属")
        };
    }

    private SimpleContentUI CreateElement()
    {
        return Object.Instantiate(elementPrefab, elementRoot);
    }
    

    /// <summary>
    /// Maps the current state to a localized label. Full load uses a fixed orange hex colour, the
    /// other problem states use the palette's bad key colour, and the normal text stays uncoloured.
    /// </summary>
    private void RefreshState()
    {
        stateTex.text = currentFurnitureInstance.state switch
        {
            FurnitureState.LackAssociatedFurniture => I18nMgr.GetText("缺少关联家具").ColorRichText(ColorPlatteUtil.GlobalTable.KeyColor_bad),
            FurnitureState.ProviderFullLoad => $"<color=#ff8800>{I18nMgr.GetText("满负载")}</color>",
            FurnitureState.Disconnected => I18nMgr.GetText("未连接").ColorRichText(ColorPlatteUtil.GlobalTable.KeyColor_bad),
            FurnitureState.Broken => I18nMgr.GetText("已损坏").ColorRichText(ColorPlatteUtil.GlobalTable.KeyColor_bad),
            _ => I18nMgr.GetText("正常")
        };
    }

    private void Focous()
    {
        // The null-conditional call makes this a no-op before any SetData.
        currentFurnitureInstance?.Focus(0.1f);
    }
}
