/*
 * Defines serializable game events, each an object whose Invoke applies one action to the game
 * (changing characters, adding school-rating effects, unlocking furniture, building styles,
 * clothes, suits or organizations, autosaving, opening a link), plus an EventGroup that bundles
 * such events with a UnityEvent. GameEventManager keeps a keyed registry of groups and a list of
 * start groups taken from the current game mode config. The UI part adds world-anchored scene
 * titles and a bar of pooled reminders showing a facility's unmet conditions. A pooled agent plays
 * a build tween on a furniture object, and a recorder captures invoked events into named macros
 * that replay them at a fixed step.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs.FacilityNs;
using FurnitureNeeded = ProjectSchoolNs.WorldNs.FacilityNs.FurnitureNeeded;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using FrameworkNs;
using FrameworkNs.EventNs;
using Zennerix.Map.Object;
using Unity.Mathematics;
using FrameworkNs.PoolNs;
using Zennerix;
using TMPro;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using Sirenix.OdinInspector;
#region Event
[Serializable]
public class ModifyGroup : GameEvent
{
    public override void Invoke()
    {
        // Every character is tested against the condition config entry named by
        // CharacterConditionKey, and only matching characters are modified.
        foreach (var item in FrameworkNs.Module<CharacterModule>.Instance.characterList)
        {
            if (Zennerix.ResourcesLoader.conditionConfig.Check(CharacterConditionKey, item))
            {
                switch (modifyType)
                {
                    case ModifyType.ModifySecondProperty:
                        break;
                    case ModifyType.ModifyBaseProperty:

                        // The float value is truncated by the cast, so 2.9 raises the chosen base
                        // property by 2 and -1.5 lowers it by 1.
                        item.ModifyBaseProperty((int)value, basePropertyType);
                        break;
                    case ModifyType.EffectNature:
                        item.ModifyNature(Nature);
                        break;
                    default:
                        break;
                }
            }
        }
    }
    public enum ModifyType
    {
        ModifySecondProperty = 1, ModifyBaseProperty = 2, EffectNature = 3
    }

    public ModifyType modifyType;
    public float value;
    public BasePropertyType basePropertyType;
    public CategoryType categoryType;
    public Vector2 Nature;

    public string CharacterConditionKey;
}
public class EventGroup
{
    /// <summary>
    /// The parameterless constructor creates both lists, while the three-argument constructor
    /// leaves gameEvent null; Invoke checks for that null.
    /// </summary>
    public EventGroup()
    {
        gameEvent = new List<GameEvent>();
        events = new UnityEvent();
    }
    public EventGroup(bool mute, string groupName, UnityEvent events)
    {
        this.mute = mute;
        this.groupName = groupName;
        this.events = events;
    }
    public void Invoke()
    {
        // The debug log is written even when the group is muted, so a muted group still shows up
        // in the log.
        if (debug)
        {
            Debug.Log($"{groupName} isInvoke" + (mute ? " but is mute" : ""));
        }
        if (!mute && !mute)
        {
            // With once set, the global variable "Event_" plus the group name records whether the
            // group already ran. The UnityEvent and the game events fire only while that flag is
            // unset.
            if (!once || (once && !FrameworkNs.Module< GlobalVariableModule>.Instance.SVC.GetValue($"Event_{groupName}", false)))
            {
                events?.Invoke();
                if (gameEvent != null)
                {
                    foreach (var item in gameEvent)
                    {
                        item.Invoke();
                    }
                }
            }
            // The flag is written after every unmuted call of a once group, including calls that
            // were skipped, so later calls never fire. A muted group never sets it.
            if (once)
            {
                GlobalVariableModule.Instance.SVC.SetValue($"Event_{groupName}", true);
            }
        }
    }
    void CreateUnityEvent()
    {
        events = new UnityEvent();
    }
    void CreateGameEventEvent()
    {
        gameEvent = new List<GameEvent>();
    }
    public bool mute;
    public string groupName;
    public bool once;
    public bool debug;
    public UnityEvent events;
    public List<GameEvent> gameEvent;
}

[Obsolete]
public class DispatchEventEvent : GameEvent
{
    public override void Invoke()
    {
        if (UI_Main.Instance.dispatchPanel.currentMap)
        {
            UI_Main.Instance.dispatchPanel.currentMap.UpdateRandom();
        }
    }
}
public class InfluenceEffect : GameEvent
{
    [I18nText(null)]
    public string reason;
    [UniqueId]
    public string reasonI18nKey;
    public int point;

    //持续时间
    public float remaing;
    public override void Invoke()
    {
        // An empty reasonI18nKey falls back to reason as the lookup key. The same key choice is
        // repeated in getEventName so that the applied effect and its displayed name match.
        string key = string.IsNullOrEmpty(reasonI18nKey) ? reason : reasonI18nKey;
        // Each Invoke appends a new entry rather than replacing one, so invoking twice adds two
        // effects with the same reason, each with point and the remaining duration.
        InfluenceModule.Instance.InfluenceAddedList.Add(
            new InfluenceModule.InfluenceAdded(reason, FrameworkNs.Framework.I18nMgr.GetText(key, reason), point, remaing));
    }
    public override string getEventIcon => "I_icon_attraction_middle";
    public override string getEventName
    {
        get
        {
            string key = string.IsNullOrEmpty(reasonI18nKey) ? reason : reasonI18nKey;
            // Builds a label such as the reason text followed by the translated rating label and
            // the point value with sign and color, inside full-width parentheses.
            return FrameworkNs.Framework.I18nMgr.GetText(key, reason) + "（" + FrameworkNs.Framework.I18nMgr.GetText("学园评分", null) + "" + TextUtil.AddOrMinusWithColor(point) + "）";
        }
    }
    public override int GetValue()
    {
        return this.point;
    }
    /// <summary>
    /// The value is converted with Convert.ToInt32. If the conversion throws, the exception is
    /// logged and point keeps its previous value.
    /// </summary>
    public override void SetValue(object value)
    {
        try
        {
            this.point = Convert.ToInt32(value);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}

public class UnlockFurnitureEvent : GameEvent
{
    public override void Invoke()
    {
        SchoolModule.Instance.UnlockFurniture(furniture, true);
    }
    public override Sprite GetIcon()
    {
        return furniture.icon;
    }
    public override string GetText()
    {
        return furniture.GetFurnitureName();
    }
    /// <summary>
    /// Creates a new tips instance on the middle UI layer each call and fills it with this
    /// furniture's details.
    /// </summary>
    public override GameObject GetTipsData()
    {
        GameObject furnitureDetialTips = ObjectTable.GetUIDataInstance("FurnitureDetialTips", UILayer.MiddleUI);
        furnitureDetialTips.GetComponent<FurnitureDetialTips>().SetData(furniture);
        return furnitureDetialTips;
    }
    /// <summary>
    /// Spawns a reward block under root and hands it this event with index 0, so the block renders
    /// the icon and text returned above.
    /// </summary>
    public EffectBar CreateUIItem(Transform root)
    {
        var go = ObjectTable.GetUIDataInstanceComponment<EffectBar>("CommonRewardBlock", UILayer.MiddleUI, root);
        go.SetData(this, 0);
        return go;
    }
    public Furniture furniture;
}
[Serializable]
public class UnlockBuildingStyle : GameEvent
{
    public override void Invoke()
    {
        SchoolModule.Instance.UnlockBuildingStyle(BuildingId, true, true);
    }
    [BuildingStyleSelecter]
    public int BuildingId;
}
[Serializable]
public class UnlockCloth : GameEvent
{
    public override void Invoke()
    {
        // If no part matches clothID, nothing is unlocked and nothing is logged; UnlockSuit
        // behaves the same way for suitID.
        if (CharacterPartSubModule.GetPart(clothID, out CharacterPart clothData))
        {
            FrameworkNs.Module< ClothModule>.Instance.UnlockPart(clothData);
        }
    }
    [CharacterPartSelecter(PartMask.all)]
    public long clothID;
}
[Serializable]
public class UnlockSuit : GameEvent
{
    public override void Invoke()
    {
        if (CharacterPartSubModule.GetPartGroup(suitID, out CharacterPartGroup partGroupData))
        {
            FrameworkNs.Module<ClothModule>.Instance.UnlockGroup(partGroupData);
        }
    }
    [CharacterSuitSelecter]
    public long suitID;
}

[Serializable]
public class UnlockOrganizationEvent : GameEvent
{
    [OrganizationSelector]
    public long OrgId;

    public override void Invoke()
    {
        OrganizationModule.Instance.UnlockOrganization(OrgId, true);
    }

    /// <summary>
    /// Each of the three UI methods looks the organization template up again and returns null when
    /// OrgId has no template.
    /// </summary>
    public override Sprite GetIcon()
    {
        if (OrganizationModule.Instance.TryGetOrganizationTemplete(OrgId, out Organization org))
        {
            return org.GetIcon(false);
        }
        else
        {
            return null;
        }
    }

    public override string GetText()
    {
        if (OrganizationModule.Instance.TryGetOrganizationTemplete(OrgId, out Organization org))
        {
            return org.GetName();
        }
        else
        {
            return null;
        }
    }

    public override GameObject GetTipsData()
    {
        if (OrganizationModule.Instance.TryGetOrganizationTemplete(OrgId, out Organization org))
        {
            var facilityDetialTips = ObjectTable.GetUIDataInstanceComponment<FacilityDetailTips>("", UILayer.MiddleUI);
            // The tips show the facility that builds the organization, wrapped in a build config
            // with only the template facility set.
            facilityDetialTips.SetData(new OrganizationBuilder.OrganzationBuildConfig() { templeteFacility = org.BuildFacility.facility });
            return facilityDetialTips.gameObject;
        }
        else
        {
            return null;
        }
    }
}
public class AutoSaveEvent : GameEvent
{
    public override void Invoke()
    {
        GameManagerV2.Instance.AutoSaveGame();
    }
}
[Serializable]
public class OpenURLEvent : GameEvent
{
    public string url;

    public override void Invoke()
    {
        Application.OpenURL(url);
    }
}
#endregion
public class GameEventManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Instance is overwritten by whichever manager wakes last. The start events are chosen here,
    /// so the game mode and archive state must already be set up before this object wakes.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        InitGameModeData();
    }
    private void InitGameModeData()
    {
       GameModeConfig startEvent = ProjectSchoolNs.GameModeModule.Instance.CurGameModeConfig;
        // Only a loaded archive that is new receives the game mode's start groups. Continuing an
        // existing archive, or having no loaded archive, gets an empty list, so InvokeStartEvent
        // then does nothing.
        if (FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive && FrameworkNs.Framework.ArchiveMgr.CurArchive.IsNewArchive)
        {
            StartEvent = startEvent.StartEvent;
        }
        else
        {
            StartEvent = new List<EventGroup>();
        }
    }
    /// <summary>
    /// An existing entry under the same key is replaced without warning.
    /// </summary>
    public void AddEvent(string key, EventGroup curEvent)
    {
        MessageConfig[key] = curEvent;
    }
    /// <summary>
    /// A missing key logs a warning and returns null, so callers must check the result.
    /// TriggerEvent instead ignores an unknown key silently.
    /// </summary>
    public EventGroup GetEvent(string key)
    {
        if (MessageConfig.TryGetValue(key, out EventGroup value))
        {
            return value;
        }
        Debug.LogWarning("No Contain Key!");
        return null;
    }
    public void TriggerEvent(string key)
    {
        if (MessageConfig.ContainsKey(key))
        {
            MessageConfig[key].Invoke();
        }
    }
    public void RemoveEvent(string key)
    {
        if (MessageConfig.ContainsKey(key))
        {
            MessageConfig.Remove(key);
        }
    }

    /// <summary>
    /// Null entries and muted groups are skipped here. EventGroup.Invoke also checks mute itself,
    /// and its once flag still applies, so a once group fires only in the first session that
    /// reaches it.
    /// </summary>
    public void InvokeStartEvent()
    {
        foreach (var item in StartEvent)
        {
            if (item != null && !item.mute)
            {
                item.Invoke();
            }
        }
    }
    public static GameEventManager Instance;
    public List<EventGroup> StartEvent;
    public List<EventGroup> DebugStartEvent;
    public Dictionary<string, EventGroup> MessageConfig;
}
#region UI
/// <summary>
/// A screen-space label that follows a world position. SetData must run before the first Update,
/// because Update destroys the object while targetPoint is null.
/// </summary>
public abstract class SceneTitle<T> : MonoBehaviour, IEventListener
{
    public virtual void OpenTitle()
    {
        onOffTween.SetForwardDirectionAndEnabled();
    }
    public virtual void CloseTitle()
    {
        onOffTween.SetBackDirectionAndEnabled();
    }
    /// <summary>
    /// The click listener is added once in Awake and removed in OnDestroy. OnClickTitle can be
    /// reassigned at any time because it is only read when the button is clicked.
    /// </summary>
    private void Awake()
    {
        if (titleButton != null)
        {
            titleButton.onClick.AddListener(onClick);
        }
    }
    void onClick()
    {
        OnClickTitle?.Invoke();
    }
    public virtual void SetData(Func<Vector3> targetPoint, T data)
    {
        this.targetPoint = targetPoint;
        this.target = data;
        // Re-parents the title to the scene UI layer, so its position is driven only by Update's
        // screen projection.
        transform.SetParent(FrameworkNs.Singleton<UIManager>.Instance.GetLayerTransform(UILayer.SceneUI));
    }
    /// <summary>
    /// Each frame the delegate is called again, so a moving target is tracked. The world point is
    /// converted with the pixel-perfect helper rather than the camera directly.
    /// </summary>
    public virtual void Update()
    {
        Vector3 pos = Vector3.zero;
        if (targetPoint != null)
        {
            if (targetPoint != null)
            {
                pos = targetPoint.Invoke();
            }
            transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(pos);
        }
        else
        {
            Helpers.DestroySelf(gameObject);
        }
    }
    /// <summary>
    /// The zoom listener registered here is paired with the unregister in OnDestroy. Subclasses
    /// that override Start or OnDestroy must call the base version to keep that pairing.
    /// </summary>
    public virtual void Start()
    {
        EventHelper.Register<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
    }

    public virtual void OnDestroy()
    {
        if (titleButton != null)
        {
            titleButton.onClick.RemoveAllListeners();
        }
        EventHelper.Unregister<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged, OnCameraZoomChanged);
    }

    #region 其它

    private void OnCameraZoomChanged(CameraZoomChangedEA args)
    {
        OnZoonChanged(args.CurZoom);
    }
    /// <summary>
    /// Empty by default; subclasses override it to react to the current zoom level.
    /// </summary>
    protected virtual void OnZoonChanged(int zoon)
    {

    }
    #endregion
    public T target;
    public Func<Vector3> targetPoint;//目标位置更新方法
    public UnityExtensions.Tween.TweenPlayer onOffTween;
    public UnityEngine.UI.Button titleButton;
    public System.Action OnClickTitle;
}
#region FacilityReminder
public class FacilityMarkBar : MonoBehaviour, IEventListener
{
    public Transform root;
    public MapFacility facility;
    /// <summary>
    /// Facility events only mark the bar dirty, and Update rebuilds at most once per frame, so
    /// several events arriving in one frame cost one Refresh.
    /// </summary>
    void Awake()
    {
        InitPool();
    }
    void OnEnable()
    {
        EventHelper.Register<MapLogicEvent, FacilityOperationProgressChangedEA>(this, MapLogicEvent.OnFacilityOperationProgressChanged, OnFacilityEventDispatch);
        EventHelper.Register<MapLogicEvent, FacilityDetailChangedEA>(this, MapLogicEvent.OnFacilityDetailChanged, OnFacilityEventDispatch);
        EventHelper.Register<MapLogicEvent, FacilityProblemChangedEA>(this, MapLogicEvent.OnFacilityProblemChanged, OnFacilityEventDispatch);
    }
    void OnFacilityEventDispatch(FacilityEA args)
    {
        // Events for other facilities, or arriving before SetData, are ignored.
        if (facility == null || facility.InstanceId != args.FailityInstanceId)
            return;
        dirtyFlag.SetDirty();
    }
    void OnDisable()
    {
        EventHelper.Unregister<MapLogicEvent, FacilityDetailChangedEA>(this, MapLogicEvent.OnFacilityDetailChanged, OnFacilityEventDispatch);
        EventHelper.Unregister<MapLogicEvent, FacilityOperationProgressChangedEA>(this, MapLogicEvent.OnFacilityOperationProgressChanged, OnFacilityEventDispatch);
        EventHelper.Unregister<MapLogicEvent, FacilityProblemChangedEA>(this, MapLogicEvent.OnFacilityProblemChanged, OnFacilityEventDispatch);
    }
    /// <summary>
    /// The pool and its holder are static, so every bar shares one set of reminders. The holder is
    /// kept across scene loads so recycled reminders survive them.
    /// </summary>
    static ObjectPool<FacilityReminder> POOL;
    static Transform blackRoom;
    /// <summary>
    /// Called from both Awake and SetData, so the pool exists even if SetData runs before this
    /// bar's Awake.
    /// </summary>
    void InitPool()
    {
        if (POOL == null)
        {
            blackRoom = new GameObject("FacilityReminderPool").transform;
            GameObject.DontDestroyOnLoad(blackRoom);
            POOL = new ObjectPool<FacilityReminder>(10, CreateElement, RecyyleElement);
        }
    }
    void RecyyleElement(FacilityReminder element)
    {
        element.gameObject.SetActive(false);
        element.transform.SetParent(blackRoom);
    }
    /// <summary>
    /// New reminders start inactive under the pool holder; Refresh activates them and moves them
    /// under root when they are taken.
    /// </summary>
    FacilityReminder CreateElement()
    {
        var element = ObjectTable.GetUIDataInstanceComponment<FacilityReminder>("FacilityReminder", UILayer.MiddleUI);
        element.gameObject.SetActive(false);
        element.transform.SetParent(blackRoom);
        return element;
    }
    public void SetData(MapFacility mapFacility)
    {
        InitPool();
        facility = mapFacility;
        dirtyFlag.SetDirty();
    }

    DirtyFlag dirtyFlag = new DirtyFlag();

    void Update()
    {
        if (dirtyFlag.IsDirty)
        {
            dirtyFlag.Wash();
            Refresh();
        }
    }
    /// <summary>
    /// Maps a condition type to its single reminder, so several unmet conditions of one type appear
    /// as one badge whose count is raised.
    /// </summary>
    Dictionary<Type, FacilityReminder> list = new Dictionary<Type, FacilityReminder>();
    void OnDestroy()
    {
        foreach (var item in list)
        {
            POOL.Recycle(item.Value);
        }
        list.Clear();
    }
    /// <summary>
    /// Every reminder is returned to the pool and the bar is rebuilt from the facility's three
    /// condition lists in a fixed order: necessary, better-for, then no-matter. Conditions whose
    /// IsTrue is set are skipped, and BeautifulNeeded is skipped only in the necessary list.
    /// </summary>
    void Refresh()
    {
        foreach (var item in list)
        {
            POOL.Recycle(item.Value);
        }
        list.Clear();
        foreach (var item in facility.NecessaryProblemList)
        {
            if (item is BeautifulNeeded)
            {
                continue;
            }
            if (item.IsTrue)
                continue;
            // Furniture and slot needs are merged into one badge. With a FurnitureNeeded followed
            // by a SlotNeeded, the first creates a badge with count 1, and the second finds that
            // FurnitureNeeded entry, raises it to 2 and adds no slot badge.
            if (item is FurnitureNeeded || item is SlotNeeded)
            {
                if (list.ContainsKey(typeof(FurnitureNeeded)) || list.ContainsKey(typeof(SlotNeeded)))
                {
                    if (list.ContainsKey(typeof(FurnitureNeeded)))
                    {
                        list[typeof(FurnitureNeeded)].count++;
                    }
                    if (!list.ContainsKey(typeof(SlotNeeded)))
                        continue;
                    list[typeof(SlotNeeded)].count++;
                    continue;
                }
            }
            // A type already present from an earlier list only raises the count, so the badge
            // keeps the color of the level it was first created with.
            if (!list.ContainsKey(item.GetType()))
            {
                FacilityReminder fR = POOL.TakeOne();
                fR.gameObject.SetActive(true);
                // A missing icon or tip gives default (null) values, and every badge starts at
                // count 1.
                fR.SetData(item.TryGetIcon(out UnityEngine.Sprite icon) ? icon : default, item.TryGetTips(out string tip) ? tip : default, 1, item.Level, item, facility);
                list.Add(item.GetType(), fR);
                fR.transform.SetParent(root);
                fR.transform.localScale = Vector3.one;
            }
            else
            {
                list[item.GetType()].count++;
            }
        }

        foreach (var item in facility.BetterForProblemList)
        {
            if (item.IsTrue)
                continue;
            if (!list.ContainsKey(item.GetType()))
            {
                FacilityReminder fR = POOL.TakeOne();
                fR.gameObject.SetActive(true);
                fR.SetData(item.TryGetIcon(out UnityEngine.Sprite icon) ? icon : default, item.TryGetTips(out string tip) ? tip : default, 1, item.Level, item, facility);
                list.Add(item.GetType(), fR);
                fR.transform.SetParent(root);
                fR.transform.localScale = Vector3.one;
            }
            else
            {
                list[item.GetType()].count++;
            }
        }

        foreach (var item in facility.NoMatterProblemList)
        {
            if (item.IsTrue)
                continue;
            if (!list.ContainsKey(item.GetType()))
            {
                FacilityReminder fR = POOL.TakeOne();
                fR.gameObject.SetActive(true);
                fR.SetData(item.TryGetIcon(out UnityEngine.Sprite icon) ? icon : default, item.TryGetTips(out string tip) ? tip : default, 1, item.Level, item, facility);
                list.Add(item.GetType(), fR);
                fR.transform.SetParent(root);
                fR.transform.localScale = Vector3.one;
            }
            else
            {
                list[item.GetType()].count++;
            }
        }
    }
}
public class FacilityReminder : MonoBehaviour, I_Tipsable
{
    public Color necessaryColor;
    public Color betterForColor;
    public Color noMatterColor;

    public UnityEngine.UI.Image BG;
    public UnityEngine.UI.Image Icon;
    public string tips;
    public TextMeshProUGUI counter;

    /// <summary>
    /// The count is stored only as the counter's text, so each increment parses that text and
    /// writes it back; the counter must always hold an integer.
    /// </summary>
    public int count
    {
        get
        {
            return int.Parse(counter.text);
        }
        set
        {
            counter.text = value.ToString();
        }
    }
    public FacilityOpenConditions condition;
    public UnityEngine.UI.Button btn;
    /// <summary>
    /// The background color follows the level: necessary and betterFor use their own colors,
    /// StaffNeeded uses noMatterColor, and any other level keeps the current color, which may come
    /// from a previous pooled use.
    /// </summary>
    public void SetData(Sprite icon, string tipsData, int count, ProjectSchoolNs.WorldNs.FacilityNs.FacilityOperationState level, FacilityOpenConditions condition, MapFacility facility)
    {
        this.condition = condition;
        this.facility = facility;
        switch (level)
        {
            case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOperationState.necessary:
                BG.color = necessaryColor;
                break;
            case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOperationState.betterFor:
                BG.color = betterForColor;
                break;
            case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOperationState.StaffNeeded:
                BG.color = noMatterColor;
                break;
            default:
                break;
        }
        this.Icon.sprite = icon;
        this.tips = tipsData;
        this.count = count;
    }
    /// <summary>
    /// The listener is added when the reminder is enabled and removed when it is disabled. Pooled
    /// reminders are toggled active repeatedly, so this pairing keeps exactly one listener
    /// attached.
    /// </summary>
    void OnEnable()
    {
        btn.onClick.AddListener(OnClick);
    }
    void OnDisable()
    {
        btn.onClick.RemoveListener(OnClick);
    }
    MapFacility facility;
    /// <summary>
    /// A click is forwarded to the condition that produced this badge, which decides what the UI
    /// does.
    /// </summary>
    void OnClick()
    {
        condition.OnUIClick();

    }
    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        return TipsUtility.GetTextTips(tips);
    }
}
#endregion
#region 动画
public class FurnitureBuildAnimationAgent : MonoBehaviour
{
    FurnitureInstance furniture;
    Transform tempParent;
    Vector3 tempPos;
    Quaternion tempRot;
    public event System.Action onPlayEnd;
    /// <summary>
    /// The furniture's parent and world pose are stored before the agent moves onto that pose and
    /// adopts the furniture as its child. The tween then animates the furniture through the agent
    /// and is restarted from time 0 in the forward direction.
    /// </summary>
    public void SetData(FurnitureInstance furniture)
    {
        this.furniture = furniture;
        var roomTransform = furniture.Furnitureinstance.transform;
        tempParent = roomTransform.parent;

        transform.position = tempPos = roomTransform.position;
        transform.rotation = tempRot = roomTransform.rotation;
        roomTransform.SetParent(transform);
        player.normalizedTime = 0;
        player.SetForwardDirectionAndEnabled();
    }

    public void OnPlayEnd()
    {
        // Restoring is skipped if the furniture record is gone or its scene object has been
        // destroyed; cleanup and despawn still happen in that case.
        if (furniture?.Furnitureinstance)
        {
            var roomTransform = furniture.Furnitureinstance.transform;
            roomTransform.SetParent(tempParent);
            // Scale is set to one rather than restored, since only parent, position and rotation
            // were stored in SetData.
            roomTransform.localScale = Vector3.one;
            roomTransform.position = tempPos;
            roomTransform.rotation = tempRot;
            roomTransform.gameObject.SetActive(true);
            furniture.spawnAnimation = null;
        }
        this.furniture = null;
        onPlayEnd?.Invoke();
        // Subscribers are cleared after they are called, so handlers from this play do not fire
        // again when the pooled agent is reused.
        onPlayEnd = null;
        MapModule.Instance.MapFurnitureSubModule.pool.Despawn(gameObject);
    }
    public UnityExtensions.Tween.TweenPlayer player;
}
#endregion 
#endregion 

#region Util
[CreateAssetMenu(fileName = "GameEventRecordConfig", menuName = "DataTable/Tools/GameEventRecordConfig")]
public class GameEventRecordConfig : SerializedScriptableObject
{
    /// <summary>
    /// Named macros of recorded events, each with two key codes stored with it.
    /// </summary>
    public Dictionary<string, RecordAction> RecordActionList;
    public float PlayStepTime = 0.2f;
    public class RecordAction
    {
        public string actionName;
        public List<GameEvent> EventList;
        public KeyCode Key1;
        public KeyCode key2;
        public RecordAction(string actionName, List<GameEvent> eventList, KeyCode key1, KeyCode key2)
        {
            this.actionName = actionName;
            EventList = eventList;
            Key1 = key1;
            this.key2 = key2;
        }

        /// <summary>
        /// Each event is scheduled at its index times PlayStepTime; with the default 0.2, three
        /// events run at 0, 0.2 and 0.4 seconds. The step is read from the recorder's config, not
        /// from this asset, so GameEventRecorder.Instance must exist.
        /// </summary>
        public void Invoke()
        {
            float time = 0;
            foreach (var item in EventList)
            {
                TaskRunner.Instance.RunDelayTask(time * GameEventRecorder.Instance.config.PlayStepTime, true, () =>
                {
                    item.Invoke();
                });
                time++;
            }

        }
    }
}
public class GameEventRecorder : SingletonMonoBehaviour<GameEventRecorder>
{
    public List<GameEvent> recordEventList = new List<GameEvent>();
    public bool isRecord;

    public System.Action OnListChanged;
    public System.Action OnStartRecord;
    public System.Action OnStopRecord;
    public GameEventRecordConfig config;
    public void SaveCurrentRecordList(string ActionName, KeyCode keycode, KeyCode keycode2)
    {
        // A duplicate name only shows a message box and the existing macro is kept. Otherwise the
        // macro stores the current list object itself, which StartRecord later replaces with a new
        // list.
        if (config.RecordActionList.ContainsKey(ActionName))
        {
            CommonButton.CommonButtonConfig[] configs =
            {
                CommonButton.NewConfirmConfig()
            };
            CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText("保存失败", null), FrameworkNs.Framework.I18nMgr.GetText("已经存在同名宏", null), "removeIcon", configs, false, null, "CommonMessageBox", false, false, 999f);
        }
        else
            config.RecordActionList.Add(ActionName, new GameEventRecordConfig.RecordAction(ActionName, recordEventList, keycode, keycode2));
    }
    /// <summary>
    /// Events are appended only while recording; at any other time the call does nothing.
    /// </summary>
    public static void AddEvent(GameEvent AddEvent)
    {
        if (SingletonMonoBehaviour<GameEventRecorder>.Instance.isRecord)
        {
            SingletonMonoBehaviour<GameEventRecorder>.Instance.recordEventList.Add(AddEvent);
            SingletonMonoBehaviour<GameEventRecorder>.Instance.OnListChanged?.Invoke();
        }
    }
    public void StartRecord()
    {
        // A fresh list is created rather than clearing the old one, so macros saved from the
        // previous recording keep their events.
        recordEventList = new List<GameEvent>();
        isRecord = true;
        OnStartRecord?.Invoke();
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnListChanged?.Invoke();
    }
    /// <summary>
    /// Stopping keeps recordEventList intact, so it can still be saved with SaveCurrentRecordList.
    /// </summary>
    public void StopRecord()
    {
        isRecord = false;
        OnStopRecord?.Invoke();
    }
}
#endregion
