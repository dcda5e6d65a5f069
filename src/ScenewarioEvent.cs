/*
 * Defines I_Effect, an effect that can be displayed and shown in a tooltip, and GameEvent, its
 * serializable abstract base. Many concrete events derive from GameEvent, and each one's Invoke
 * applies a single change through module singletons such as MapModule, TimeModule and
 * MissionModule. Each event reports its own name, icon, value and priority, which feed the effect
 * bar built by CreateUIItem and the text tooltip. Register adds an event to the "effect list"
 * entry of a DynamicPorperty unless showInConclusion is false. The lock events keep one static
 * Locker per class, so a later instance of the same class can release a lock an earlier one took.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.Common;
using Zennerix.MissionSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// These defaults serve implementers that don't supply their own members. GameEvent declares public
/// versions of them, and a class's own implementation takes precedence over an interface default.
/// </summary>
public interface I_Effect : I_DisplayableItem, I_Tipsable, IEventSystemHandler
{
    public const string CommonRewardBlock = "CommonRewardBlock";

    string GetText();

    int GetValue();

    float GetPriority();

    Sprite GetIcon();

    int GetPeopleCount();

    /// <summary>
    /// By default the sprite-decorated text is just the plain text.
    /// </summary>
    string GetTextWithSprite()
    {
        return GetText();
    }

    Color GetBackgroundColor()
    {
        return default(Color);
    }

    /// <summary>
    /// Uses the given template prefab, or "EffectBar" when templete is null or empty. It
    /// instantiates the prefab on the middle UI layer under root and fills it with this effect and
    /// its people count.
    /// </summary>
    GameObject I_DisplayableItem.CreateUIItem(Transform root, string templete)
    {
        EffectBar uIDataInstanceComponment;
        if (!string.IsNullOrEmpty(templete))
        {
            uIDataInstanceComponment =
                ObjectTable.GetUIDataInstanceComponment<EffectBar>(templete, UILayer.MiddleUI, root);
        }
        else
        {
            uIDataInstanceComponment =
                ObjectTable.GetUIDataInstanceComponment<EffectBar>("EffectBar", UILayer.MiddleUI, root);
        }

        uIDataInstanceComponment.SetData(this, GetPeopleCount());
        return uIDataInstanceComponment.gameObject;
    }

    bool I_Tipsable.Tipsable => true;

    /// <summary>
    /// The tooltip is a plain text tip built from GetText.
    /// </summary>
    GameObject I_Tipsable.GetTipsData()
    {
        return TipsUtility.GetTextTips(GetText());
    }

    void I_Tipsable.DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    /// <summary>
    /// Has an empty body. GameEvent's SetValue takes object, which is a separate overload, so it
    /// does not replace this method.
    /// </summary>
    public void SetValue(float value)
    {
    }
}

[I18nText(true)]
[Serializable]
public abstract class GameEvent : I_Effect, I_DisplayableItem, I_Tipsable, IEventSystemHandler
{
    public abstract void Invoke();

    /// <summary>
    /// Defaults to ToString, which, unless overridden, gives the full type name.
    /// </summary>
    public virtual string getEventName => ToString();

    public virtual string getEventIcon => "DefaultEventIcon";

    public virtual float GetPriority()
    {
        return 0f;
    }

    public virtual Sprite GetIcon()
    {
        return SpriteTable.GetSprite(getEventIcon);
    }

    /// <summary>
    /// Reads getEventName, so a subclass can override just the name to change the bar label and the
    /// tooltip text.
    /// </summary>
    public virtual string GetText()
    {
        return getEventName;
    }

    public virtual string GetTextWithSprite()
    {
        return GetText();
    }

    public virtual int GetValue()
    {
        return 0;
    }

    public virtual Color GetBackgroundColor()
    {
        return default(Color);
    }

    public virtual void SetValue(object value)
    {
    }

    public virtual int GetPeopleCount()
    {
        return 0;
    }

    /// <summary>
    /// 创建一个效果显示
    /// </summary>
    /// <param name="templete">为空时使用默认预设</param>
    /// <returns></returns>
    public virtual GameObject CreateUIItem(Transform root, string templete = null)
    {
        EffectBar uIDataInstanceComponment;
        if (!string.IsNullOrEmpty(templete))
        {
            uIDataInstanceComponment =
                ObjectTable.GetUIDataInstanceComponment<EffectBar>(templete, UILayer.MiddleUI, root);
        }
        else
        {
            uIDataInstanceComponment =
                ObjectTable.GetUIDataInstanceComponment<EffectBar>("EffectBar", UILayer.MiddleUI, root);
        }

        uIDataInstanceComponment.SetData(this, GetPeopleCount());
        return uIDataInstanceComponment.gameObject;
    }

    public virtual bool Tipsable => true;

    public virtual GameObject GetTipsData()
    {
        return TipsUtility.GetTextTips(GetText());
    }

    public virtual void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    /// <summary>
    /// Adds this event to the list stored under "effect list" when showInConclusion is true. A
    /// missing key, or a value that isn't a List&lt;I_Effect&gt;, leaves the property unchanged.
    /// </summary>
    public virtual void Register(DynamicPorperty property)
    {
        if (showInConclusion)
        {
            if (property.TryGetValue("effect list", out var value))
            {
                (value.value as List<I_Effect>)?.Add(this);
            }
        }
    }

    /// <summary>
    /// Subclasses return false to stay out of the list built by Register.
    /// </summary>
    public virtual bool showInConclusion => true;
}

[Serializable]
public class Event_CreateFurniture : GameEvent
{
    public PlaceableBase furiture;

    public Vector3Int pos;

    public FourDirAxis dir;

    public Vector3Int size;

    /// <summary>
    /// The name joins the localized prefix, the furniture name, and the ToString forms of pos and
    /// dir.
    /// </summary>
    public override string getEventName =>
        FrameworkNs.Framework.I18nMgr.GetText("放置家具：", null) + furiture.GetFurnitureName() + pos + dir;

    public override void Invoke()
    {
        // Creation goes by template Id, so the furniture field only supplies that Id and the
        // display name.
        Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(furiture.Id, pos, dir, size);
    }
}

[Serializable]
public class Event_CreateFacility : GameEvent
{
    public Facility facility;

    public List<Vector3Int> occupy;

    public override string getEventName => FrameworkNs.Framework.I18nMgr.GetText("创建设施：", null) + facility.GetFacilityName();

    public string linkOrganizationGUID;

    /// <summary>
    /// Only logs an error; no facility is created.
    /// </summary>
    public override void Invoke()
    {
        Debug.LogError("废弃事件");
    }
}

[Serializable]
public class Event_DeleteFurniture : GameEvent
{
    public PlaceableBase furniture;

    public Vector3Int pos;

    public override string getEventName =>
        FrameworkNs.Framework.I18nMgr.GetText("移除家具：", null) + furniture.GetFurnitureName() + pos;

    public override void Invoke()
    {
        // Pooled set, handed back to the pool after the loop.
        var temp = CollectionPool.GetHashSet<FurnitureInstance>();
        // Fills the set with every furniture instance at pos, which may include pieces from other
        // templates.
        Module<MapModule>.Instance.AddAllFurniture(pos, temp);
        foreach (var item in temp)
        {
            // Compares templates by reference, so only pieces placed from this exact PlaceableBase
            // are deleted. The nav mesh of floor pos.y is rebuilt after each deletion.
            if (item.PlaceableBase == furniture)
            {
                Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(item);
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pos.y);
            }
        }

        CollectionPool.Recycle(temp);
    }
}

[Serializable]
public class Event_DeleteFacility : GameEvent
{
    public Facility facility;

    public Vector3Int pos;

    public override string getEventName => FrameworkNs.Framework.I18nMgr.GetText("移除设施：", null) + facility.GetFacilityName();

    public override void Invoke()
    {
        // All three checks must hold: the area at pos is a Room, the room has a map facility, and
        // that facility is this exact Facility object. Otherwise nothing happens.
        if (Module<MapModule>.Instance.GetArea(pos) is Zennerix.Map.Room room &&
            Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out var mapF) &&
            mapF.Facility == facility)
        {
            // The floor is read from the room before the facility and room are removed, then used
            // for the nav mesh rebuild.
            int floor = room.floor;
            Module<MapModule>.Instance.FacilitySubModule.DeleteFacility(mapF);
            Module<MapModule>.Instance.RoomSubModule.RemoveRoom(mapF.Room, false);
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(floor);
        }
    }
}

[Serializable]
public class Event_DeleteFacilityV2 : GameEvent
{
    [FacilitySelector] public long FacilityId;

    public Vector3Int pos;

    public override string getEventName
    {
        get
        {
            // Falls back to the raw Id in the name when no template has that Id.
            if (Module<MapModule>.Instance.FacilitySubModule.TryGetFacilityTemplate(FacilityId, out var result))
            {
                return FrameworkNs.Framework.I18nMgr.GetText("移除设施：", null) + result.GetFacilityName();
            }

            return FrameworkNs.Framework.I18nMgr.GetText("移除设施：", null) + FacilityId;
        }
    }

    public override void Invoke()
    {
        // Matches by Id instead of by reference, so any facility built from the template with
        // FacilityId qualifies.
        if (Module<MapModule>.Instance.GetArea(pos) is Zennerix.Map.Room room &&
            Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out var mapF) &&
            mapF.Facility.Id == FacilityId)
        {
            int floor = room.floor;
            Module<MapModule>.Instance.FacilitySubModule.DeleteFacility(mapF);
            Module<MapModule>.Instance.RoomSubModule.RemoveRoom(mapF.Room, false);
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(floor);
        }
    }
}

[Serializable]
public class Event_RucruitAllTeacher : GameEvent
{
    public override void Invoke()
    {
        Module<CharacterModule>.Instance.teacherRecruitSubModule.RecruitAllStaff();
    }
}

[Serializable]
public class Event_RucruitAllStudent : GameEvent
{
    public override void Invoke()
    {
        Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitAllStudent();
    }
}

[Serializable]
public class Event_AutoDistributionClass : GameEvent
{
    public override void Invoke()
    {
    }
}

[Serializable]
public class Event_AutoDistributionTeacherJob : GameEvent
{
    public override void Invoke()
    {
        // Pooled linked list, so each filled slot can be taken off the front cheaply.
        var jobSlots = CollectionPool.GetCollection<LinkedList<JobSlot>>();
        // Every slot with no members is collected.
        foreach (var item in Module<OrganizationModule>.Instance.JobSlotDict)
        {
            var slot = item.Value;
            if (slot.GetMembers().Count <= 0)
            {
                jobSlots.AddLast(slot);
            }
        }

        // Teachers are taken in teacherList order. For example, with 3 empty slots and 5 teachers,
        // the first 3 get slots and the last 2 stay unassigned.
        foreach (var item in Module<CharacterModule>.Instance.TeacherSubModule.teacherList)
        {
            if (jobSlots.Count <= 0)
            {
                break;
            }

            // Each teacher is set up on the next empty slot, one after another.
            jobSlots.First.Value.SetupCharacter(item);
            jobSlots.RemoveFirst();
        }

        CollectionPool.Recycle(jobSlots);
    }
}

[Serializable]
public class SpecifiedCharacterEvent : GameEvent
{
    public string key;

    public CharacterBehaviour.CharacterBehaviourGroupV2 behaviour;

    public CharacterBehaviour.MemoryLink[] memoryLink;

    public float staticDeadLine;

    public override void Invoke()
    {
        // Forwards only for a key already present in CharacterList; an unknown key just logs a
        // warning.
        if (Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.CharacterList.ContainsKey(key))
        {
            Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.SpecifiedCharacterEvent(key, behaviour,
                memoryLink, staticDeadLine);
        }
        else
        {
            Debug.LogWarning("特殊角色不包含该Key： " + key);
        }
    }
}

[Serializable]
public class ClearSpecifiedCharacterEvent : GameEvent
{
    public string key;

    public override void Invoke()
    {
        Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.ClearSpecifiedCharacterEvent(key);
    }
}

[Serializable]
public class ShowBackGround : GameEvent
{
    public BackGroundManager.BackGroundType type;

    public float Duration;

    public override void Invoke()
    {
        // With no BackGroundManager instance, the event does nothing.
        if (SingletonMonoBehaviour<BackGroundManager>.Instance == null)
        {
            return;
        }

        // The true argument is the show flag; CloseBackGround passes false for the same type and
        // Duration.
        SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(type, true, Duration);
    }
}

[Serializable]
public class CloseBackGround : GameEvent
{
    public BackGroundManager.BackGroundType type;

    public float Duration;

    public override void Invoke()
    {
        SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(type, false, Duration);
    }
}

[Serializable]
public class InstanlateGameObject : GameEvent
{
    public GameObject Object;

    public string key;

    public UILayer layer = UILayer.TopUI;

    public bool isUI;

    public override void Invoke()
    {
        GameObject gameObject;
        // There are three cases. A non-empty key that isn't registered creates and registers an
        // instance. A registered key reuses the stored object, so repeated calls make no copies.
        // An empty key that isn't registered creates a new unregistered instance each time.
        if (key != "" && !SceneObjectLibrary.Instance.NameObjectDict.ContainsKey(key))
        {
            if (Object == null)
            {
                Debug.LogWarningFormat("Key:{0} 对应的Object为空", key);
            }

            gameObject = UnityEngine.Object.Instantiate(Object);
            // Registering under key lets DestoryGameObject find and destroy this instance later.
            SceneObjectLibrary.Instance.NameObjectDict.Add(key, gameObject);
        }
        else if (SceneObjectLibrary.Instance.NameObjectDict.ContainsKey(key))
        {
            gameObject = SceneObjectLibrary.Instance.NameObjectDict[key];
        }
        else
        {
            gameObject = UnityEngine.Object.Instantiate(Object);
        }

        if (isUI)
        {
            if (gameObject == null)
            {
                return;
            }

            RectTransform layerTransform = Singleton<UIManager>.Instance.GetLayerTransform(layer);
            // Passing false keeps the object's local position, rotation and scale, instead of its
            // world ones, when it is parented under the UI layer.
            gameObject.transform.SetParent(layerTransform, false);
            gameObject.GetComponent<RectTransform>().offsetMax = Vector2.one;
            gameObject.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        }
    }
}

[Serializable]
public class DestoryGameObject : GameEvent
{
    public string key;

    public override void Invoke()
    {
        // An unknown key does nothing. A known key destroys the object and drops the entry, so the
        // key can be registered again.
        if (SceneObjectLibrary.Instance.NameObjectDict.ContainsKey(key))
        {
            UnityEngine.Object.Destroy(SceneObjectLibrary.Instance.NameObjectDict[key]);
            SceneObjectLibrary.Instance.NameObjectDict.Remove(key);
        }
    }
}

[Serializable]
public class TriggerMissionV2 : GameEvent
{
    public MissionGrph mission;

    public override void Invoke()
    {
        // A missing graph opens nothing.
        if (mission == null)
        {
            return;
        }

        Module<MissionModule>.Instance.OpenGraphMission(mission.MissionId);
    }
}

[Serializable]
public class TriggerMissionV3 : GameEvent
{
    [MissionSelector]
    public long MissionId;

    public CharacterBehaviour.MemoryLink[] memoryLinks;

    public bool checkIsCompleted;

    public bool checkIsUnqiue;

    public override void Invoke()
    {
        // A zero MissionId opens nothing.
        if (MissionId == 0L)
        {
            return;
        }

        // The optional guards run in order: first skip a mission already completed, then skip one
        // already opened or active. With both flags set, a completed, opened or active mission is
        // not opened again.
        if (checkIsCompleted && Module<MissionModule>.Instance.IsCompletedMission(MissionId))
        {
            return;
        }

        if (checkIsUnqiue && Module<MissionModule>.Instance.IsOpenedOrActivedMissionById(MissionId))
        {
            return;
        }

        Module<MissionModule>.Instance.OpenGraphMission(MissionId);
    }
}

[Serializable]
public class SetTimeSpeed : GameEvent
{
    public int Speed;

    public override string getEventName {
        get {
            // The shown name is the localized prefix followed by the Speed number.
            return FrameworkNs.Framework.I18nMgr.GetText("设置时间速度：", null) + Speed;
        }
    }

    public override void Invoke()
    {
        if (Speed > 0)
        {
            Module<TimeModule>.Instance.SetTimeSpeed(Speed);
        }
        else
        {
            Module<TimeModule>.Instance.SetTimeSpeed(Speed);
        }
    }
}

[Serializable]
public class ModifyValue : GameEvent
{
    public enum ModifyType
    {
        EffectMoney,
        EffectReputation,
        ExamPreparation,
        Score
    }

    public ModifyType modifyType;

    public float value;

    public MoneyUseType moneyUseType;

    public string scoreScources;

    public override void Invoke()
    {
        // Only EffectMoney and Score change state here. The value is cast to int, which truncates
        // toward zero, so 12.9 becomes 12 and -3.7 becomes -3.
        switch (modifyType)
        {
            case ModifyType.EffectMoney:
                Module<SchoolModule>.Instance.AddMoney((int)value, moneyUseType);
                break;
            case ModifyType.Score:
                Module<SchoolScoreModule>.Instance.ModifyScore(scoreScources, (int)value);
                break;
        }
    }

    public override string getEventIcon {
        get {
            // Reputation and Score share one icon; ExamPreparation falls through to the default
            // icon.
            switch (modifyType) {
                case ModifyType.EffectMoney:
                    return "I_icon_Money_middle";
                case ModifyType.EffectReputation:
                    return "I_icon_attraction_small";
                case ModifyType.Score:
                    return "I_icon_attraction_small";
            }

            return "DefaultEventIcon";
        }
    }

    public override string getEventName {
        get {
            return TextTable.ModifyValueTypeI18n[modifyType].GetText() + TextUtil.AddOrMinus(value);
        }
    }

    public override string GetTextWithSprite() {
        return EmojiTable.globalTable.modifyValueTypeGroup.Get(modifyType) + TextUtil.AddOrMinus(value);
    }

    /// <summary>
    /// Money ranks at 10 plus the value in millions, so 500000 gives 10.5. Reputation ranks at 11
    /// plus the value in hundreds, so 50 gives 11.5. Every other type ranks 0.
    /// </summary>
    public override float GetPriority() {
        switch (modifyType) {
            case ModifyType.EffectMoney:
                return (10 + value / 1000000f);
            case ModifyType.EffectReputation:
                return (11 + value / 100f);
        }

        return 0;
    }

    public override int GetValue()
    {
        return (int)value;
    }

    public override void SetValue(object value)
    {
        try
        {
            // A value that Convert can't turn into a float is logged and leaves this.value
            // unchanged.
            this.value = Convert.ToSingle(value);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}

[Serializable]
public class ModifyCurrency : GameEvent
{
    public CurrencyType type;

    public int value;

    public MoneyUseType useType = MoneyUseType.Event;

    public override void Invoke()
    {
        Module<SchoolModule>.Instance.ModifyCurrency(type, value, this.useType);
    }

    public override int GetValue()
    {
        return value;
    }

    public override void SetValue(object value)
    {
        try
        {
            // Works like ModifyValue.SetValue but converts to int; on failure the old value stays.
            this.value = Convert.ToInt32(value);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override Sprite GetIcon()
    {
        return SpriteTable.GetCurrenyTypeIcon(type);
    }

    public override string GetText()
    {
        return TextTable.CurrencyTypeAmountText(type, value);
    }

    public override string GetTextWithSprite()
    {
        return EmojiTable.globalTable.CurrencyTypeGroup.Get(type) + TextTable.CurrencyTypeAmountText(type, value);
    }
    
    /// <summary>
    /// getEventName reads GetText, which this class overrides without reading getEventName, so the
    /// two don't call each other in a loop.
    /// </summary>
    public override string getEventName => GetText();
}

[Serializable]
public class SendMessageBox : GameEvent
{
    [I18nText(true)]
    public List<CommonButton.CommonButtonConfig> buttons;

    /// <summary>
    /// Invoked when the box closes, if it is set.
    /// </summary>
    public EventGroup onCloseCall;

    [UniqueId]
    public string TitleI18nKey;

    [I18nText(null)]
    public string Title;

    [UniqueId]
    public string CommentI18nKey;

    [I18nText(null)]
    [Multiline]
    public string Comment;

    public Sprite icon;

    public bool canClose;
    
    [UIPrefabAsset(null, null)]
    public string TemplateKey = "CommonMessageBox2";

    public override void Invoke()
    {
        // Title and Comment are localized through I18nMgr.GetText at invoke time. buttons is
        // copied into a new array, so a null buttons list throws here.
        CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText(Title), FrameworkNs.Framework.I18nMgr.GetText(Comment), icon, buttons.ToArray(), canClose, delegate
        {
            onCloseCall?.Invoke();
        }, TemplateKey);
    }
}

[Serializable]
public class SetDayRange : GameEvent
{
    public Vector2 SimulationDayRange;

    public override void Invoke()
    {
        Module<TimeModule>.Instance.SetSimulationDayRange(SimulationDayRange);
    }
}

[Serializable]
public class UnLockSubject : GameEvent
{
    [TechnologySelecter]
    public long TechnologyNodeId;

    public bool showRedPoint;

    public bool showMessageBox;

    public override void Invoke()
    {
        // Nodes already researched are left alone. Otherwise the node is force-unlocked, with the
        // red point and message box flags passed through.
        if (!Module<TechnologyModule>.Instance.CheckIsResearched(TechnologyNodeId))
        {
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(TechnologyNodeId, showRedPoint, showMessageBox, true);
        }
    }
}

[Serializable]
public class SetTimeInteractable : GameEvent
{
    public bool TimeInteractable;

    public override void Invoke()
    {
    }
}

[Serializable]
public class SetTimeUIPause : GameEvent
{
    /// <summary>
    /// One locker is shared by every instance of this class, so a pause event and a later resume
    /// event act on the same lock.
    /// </summary>
    private static Locker locker = new Locker();

    public bool UIPause;

    /// <summary>
    /// Keeps this event out of the list built by Register.
    /// </summary>
    public override bool showInConclusion => false;

    public override void Invoke()
    {
        if (UIPause)
        {
            Module<TimeModule>.Instance.AddTimeUpdateLocker(locker);
        }
        else
        {
            Module<TimeModule>.Instance.RemoveTimeUpdateLocker(locker);
        }
    }
}

[Serializable]
public class SetTimeSimulation : GameEvent
{
    private static Locker locker = new Locker();

    public bool IsSimulation;

    public override void Invoke()
    {
        // The flag is inverted: IsSimulation false adds the simulation locker, and true removes
        // it.
        if (!IsSimulation)
        {
            Module<TimeModule>.Instance.AddTimeSimulationLocker(locker);
        }
        else
        {
            Module<TimeModule>.Instance.RemoveTimeSimulationLocker(locker);
        }
    }
}

[Serializable]
public class SetBuilderEditLock : GameEvent
{
    /// <summary>
    /// The static locker is shared, so any SetBuilderEditLock with Lock false releases the lock
    /// taken by one with Lock true.
    /// </summary>
    private static Locker locker = new Locker();

    public bool Lock;

    public override void Invoke()
    {
        if (Lock)
        {
            Module<MapModule>.Instance.BuildingSubModule.EditLocker.Lock(locker);
        }
        else
        {
            Module<MapModule>.Instance.BuildingSubModule.EditLocker.Unlock(locker);
        }
    }
}

[Serializable]
public class SetOverwrideSchedule : GameEvent
{
    public Schedule schedule;

    public override void Invoke()
    {
        // Each call wraps the schedule in a new ScheduleInstance.
        Module<OrganizationModule>.Instance.SetOverwrideSchedule(new ScheduleInstance(schedule));
    }
}
