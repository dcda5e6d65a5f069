/*
 * Shows an externally owned group of characters in a table and lets the player change it through a
 * pop-up select box, drag and drop onto the table, a full group editor panel and right-click
 * removal. The list is not modified here: SetData supplies a getter to read it and OnAdd/OnRemove
 * callbacks to change it, and every add passes through onAdd, which enforces MaxCount. OnEnable
 * wires the table, drag handler, module events and buttons; OnDisable removes the subscriptions
 * and listeners and closes the select box. Refresh does nothing until SetData has set the getter.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_CharacterSlot_Mutiply : SerializedMonoBehaviour, IPointerClickHandler {
    /// <summary>
    /// 选择框标题的国际化字段
    /// </summary>
    [PostI18nText] public string OverrideSelectBoxTitle { get; set; }

    /// <summary>
    /// Returns the override title when it is non-empty, otherwise the localized text from
    /// SelectBoxTitleI18n.
    /// </summary>
    [PostI18nText]
    public string GetBoxTitle() {
        if (!string.IsNullOrEmpty(OverrideSelectBoxTitle)) {
            return OverrideSelectBoxTitle;
        }

        return SelectBoxTitleI18n.GetText();
    }

    public Transform SelectBoxPovit;

    public string Title { get; set; }
    public Func<List<CharacterEntity>> CharacterGroup;
    public CharacterPanelV3 table;

    public DragCallBackFrame dragCallBackFrame;

    public Button EditButton;
    public Button PanelButton;

    public GameObject emptyBlock;
    public TextMeshProUGUI emptyTMP;

    /// <summary>
    /// Zero or less means no limit, because onAdd and Refresh apply it only when positive; SetData
    /// defaults it to -1.
    /// </summary>
    [NonSerialized] public int MaxCount;
    /// <summary>
    /// Read afresh on each use, both to filter the select box pool and as the table's drop
    /// condition.
    /// </summary>
    public ConditionSelecter offerCondition;
    public SuitableGroupType suitableGroupType;

    [UIPrefabAsset(typeof(CharacterGroupFilter))]
    public string[] currentFilters;

    [UIPrefabAsset(typeof(CharacterGroupFilter))]
    public string[] SelecterFilters;

    public ClassifyType classifyType;
    /// <summary>
    /// Only the InDispatch flag is read here: when set, characters in the dispatch module's list
    /// are left out of the pool.
    /// </summary>
    public CharacterFilter reverseFilter;

    /// <summary>
    /// 承认这个角色被添加
    /// </summary>
    [NonSerialized] public Action<CharacterEntity> OnAdd;

    /// <summary>
    /// 一定要移除这个角色
    /// </summary>
    [NonSerialized] public Action<CharacterEntity> OnRemove;

    /// <summary>
    /// Set by SetData; when false, slot and table clicks are ignored and the panel button is
    /// disabled.
    /// </summary>
    private bool allowEdit;
    public float UIHeight = 100;
    public bool dontControlSize;

    /// <summary>
    /// MaxCount and the getter are stored before Refresh so the first title already shows count and
    /// limit; the table gets the same getter and so reads the live group.
    /// </summary>
    public void SetData(Func<List<CharacterEntity>> currentGroupGetter, Action<CharacterEntity> OnAdd, Action<CharacterEntity> OnRemove, int MaxCount = -1, bool allowEdit = true) {
        this.MaxCount = MaxCount;
        CharacterGroup = currentGroupGetter;
        table.SetData(currentGroupGetter, currentFilters, GetBoxTitle(), ClassifyType.None);
        Refresh();

        RectTransform rect = transform.GetComponent<RectTransform>();
        // Only the height is forced to UIHeight; the width is kept.
        if (!dontControlSize) {
            Vector2 s = rect.sizeDelta;
            s.y = UIHeight;
            rect.sizeDelta = s;
        }

        this.OnAdd = OnAdd;
        this.OnRemove = OnRemove;
        this.allowEdit = allowEdit;
        PanelButton.interactable = allowEdit;
        if (emptyTMP) {
            emptyTMP.text = allowEdit ? FrameworkNs.Framework.I18nMgr.GetText("选择派遣人员", null) : "";
        }

        // Read-only slots give emptyBlock to the table as its empty marker; editable ones give
        // null.
        table.SetEmptyMark(allowEdit ? null : emptyBlock);
    }

    public void OnRightClickTable(PointerEventData eventData) {
        // The menu is offered only when editing is allowed and the group has members.
        if (allowEdit && CharacterGroup().Count > 0)
            CommonUIMenu.NewMenu(FrameworkNs.Framework.I18nMgr.GetText("清空", null), new[] {
                CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement("congeIcon", FrameworkNs.Framework.I18nMgr.GetText("移除全部", null),
                    () => {
                        // The group is copied first so OnRemove callbacks that change the live
                        // list do not disturb the loop.
                        CharacterEntity[] characters = CharacterGroup().ToArray();
                        foreach (var item in characters)
                            OnRemove?.Invoke(item);
                    })
            }, nameof(CommonUIMenu));
    }

    public void OnLeftClickCharacterElement(PointerEventData eventData, ICommonUIElement element) {
        if (!allowEdit) {
            return;
        }

        if (element.GetDataObject() is CharacterEntity) {
            var character = (CharacterEntity) element.GetDataObject();
            if (character != null) {
                // Two clicks on character slots less than 0.2 s apart in unscaled time count as a
                // double click: clicks at 5.00 and 5.15 s differ by 0.15, so Focus(0.1f) is called
                // and the map selection is set to the character.
                if (Time.unscaledTime - lastSelectTime < 0.2f) {
                    character.Focus(0.1f);
                    Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(character);
                }

                character.Select();
            }

            // Only clicks on character slots update the timestamp; every left click that passes
            // the allowEdit check still opens the select box.
            lastSelectTime = Time.unscaledTime;
        }

        OpenSelectBox();
    }

    public void OnRightClickCharacterElement(PointerEventData eventData, ICommonUIElement element) {
        if (!allowEdit) {
            return;
        }

        if (element.GetDataObject() is CharacterEntity) {
            // Refreshing the open select box lets the removed character appear again in its pool,
            // which leaves out current members.
            RemoveElements(new[] {element});
            Refresh();
            SelectBox.RefreshSelectBox(this);
        }
    }

    #region UIEvents

    void OnEnable() {
        SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement += OnCharacterBeginDrage;
        SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement += OnCharacterEndDrage;
        Module<CharacterModule>.Instance.onCharacterListChange += Refresh;
        Module<OrganizationModule>.Instance.OnJobChanged += Refresh;
        // The condition is passed as a lambda so each drop check reads offerCondition's current
        // value rather than a copy taken now.
        table.SetPutable(() => offerCondition.Condition, AddElements, RemoveElements);
        table.onRightClickSlot = OnRightClickCharacterElement;
        table.onLeftClickSlot = OnLeftClickCharacterElement;
        table.onRightClickTable = OnRightClickTable;
        Refresh();
        // Listeners are cleared before adding so repeated enables do not stack handlers.
        EditButton.onClick.RemoveAllListeners();
        EditButton.onClick.AddListener(EditSlotMember);
        PanelButton.onClick.RemoveAllListeners();
        PanelButton.onClick.AddListener(OpenSelectBox);
    }

    void OnDisable() {
        // If the drag handler singleton is gone, nothing is unsubscribed, including the module
        // events, and the select box is not closed.
        if (!SingletonMonoBehaviour<CommonUIDragHander>.Instance) {
            return;
        }

        SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement -= OnCharacterBeginDrage;
        SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement -= OnCharacterEndDrage;
        Module<CharacterModule>.Instance.onCharacterListChange -= Refresh;
        Module<OrganizationModule>.Instance.OnJobChanged -= Refresh;
        SelectBox.CloseSelectBox(this);
        EditButton.onClick.RemoveAllListeners();
        PanelButton.onClick.RemoveAllListeners();
    }

    #endregion

    #region Events



    /// <summary>
    /// Candidates are the suitable group for suitableGroupType, kept only if they pass
    /// offerCondition (or none is set), are not already members and, with InDispatch in
    /// reverseFilter, are not among the dispatchers.
    /// </summary>
    private List<CharacterEntity> GetCharacterPool() {
        var basic = CharacterFinder.GetSuitableGroup(suitableGroupType);
        List<CharacterEntity> res = new List<CharacterEntity>();
        var standby = CharacterGroup();
        foreach (var character in basic) {
            if (offerCondition.Condition == null || offerCondition.Condition.CheckCondition(character).Item1) {
                if (!standby.Contains(character)) {
                    if (!reverseFilter.HasFlag(CharacterFilter.InDispatch) || !Module<DispatchModule>.Instance.allDispatchers.Contains(character))
                        res.Add(character);
                }
            }
        }

        return res;
    }

    public void OpenSelectBox() {
        // When the call returns true the box is wired with events, filters, title and pool;
        // otherwise the existing box is only refreshed. GetCharacterPool is passed itself, not its
        // result.
        if (SelectBox.GetOrCreateSelectBox<CharacterSelectBoxV2>(this, "CharacterSelectBox_Horizontal", out var res)) {
            res.OnClickEmpty += OpenRecruitPanel;
            res.OnSelectItems += OnSelectBoxCharacter;
            res.Init(SelecterFilters);
            res.UpdateTitle(GetBoxTitle());
            res.SetData(GetCharacterPool, classifyType);
            res.SetTarget(transform);
        }
        else {
            res.RefreshBox();
        }
    }

    private void OnSelectBoxCharacter(IReadOnlyList<CharacterEntity> selected) {
        // Each pick goes through onAdd, so with a limit of 3, two members and three picks, the
        // first is added and, if OnAdd puts it into the group, the other two are refused.
        if (selected.Count <= 0)
            return;
        using (CollectionPool.Scope<List<CharacterEntity>> scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>()) {
            foreach (var c in selected) {
                if (onAdd(c)) {
                    scope.Collection.Add(c);
                }
            }

            // The drop sound plays even when the limit refused every pick.
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
            SelectBox.RefreshSelectBox(this);
            Refresh();
            //小人的UI部分
            if (scope.HasItem) {
                using (CollectionPool.Scope<List<(CharacterEntity, I_FollowableTarget)>> dictList = CollectionPool.GetCollectionScope<List<(CharacterEntity, I_FollowableTarget)>>()) {
                    foreach (var character in scope.Collection) {
                        // The lambda looks the slot up each time it runs, so it follows the
                        // element Refresh created; when the slot is missing or destroyed it
                        // returns a point at -10000 on each axis.
                        dictList.Collection.Add((character, new FuncAgent(() => {
                            if (table.ElementDict.TryGetValue(character, out var com) && com) {
                                return com.transform.position;
                            }
                            else {
                                return new Vector3(-10000f, -10000f, -10000);
                            }
                        })));
                    }

                    // Only characters actually added are passed to the talk module, together with
                    // this slot.
                    if (dictList.HasItem)
                        Module<CharacterTalkModule>.Instance.PutCharactersToUI(this, dictList.Collection);
                }
            }
        }
    }

    private void OpenRecruitPanel() {
        // Only the students, teachers and other staff types open a panel; other values do nothing.
        switch (suitableGroupType) {
            case (SuitableGroupType.Students): {
                RucruitPanel = UI_Main.OpenStudentRecruitPanel();
                // The select box is reopened once the panel closes.
                RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                break;
            }
            case (SuitableGroupType.Teachers): {
                RucruitPanel = UI_Main.OpenTeacherRecruitPanel();
                RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                break;
            }
            case (SuitableGroupType.OtherStaff): {
                RucruitPanel = UI_Main.OpenOtherStaffRecruitPanel();
                RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                break;
            }
        }
    }

    private void OnRucruitPanellClose() {
        // The listener removes itself so each opened panel reopens the box once, after a 0.01 s
        // delay through TaskRunner.
        RucruitPanel.OnClose.RemoveListener(OnRucruitPanellClose);
        TaskRunner.Instance.RunDelayTask(0.01f, true, OpenSelectBox);
    }

    UIPanelBase RucruitPanel;

    private void EditSlotMember() {
        // Opens the group editor only while no editor is held in selecter; it gets the full
        // suitable group and the current members and applies changes through OnApplyEdit.
        if (selecter == null) {
            selecter = ObjectTable.GetUIDataInstanceComponment<CharacterGroupSelecterV2>("CharacterGroupSelecterV2");
            var list = CharacterFinder.GetSuitableGroup(suitableGroupType);
            selecter.SetData(list, CharacterGroup(), SelecterFilters, SelecterFilters, classifyType);
            selecter.OnApply += OnApplyEdit;
            selecter.OpenPanel();
        }
    }

    /// <summary>
    /// Removals run before adds, and adds use onAdd so the limit still applies. With a limit of 3,
    /// a full group and a target that swaps one member, the old member is removed first so the
    /// new one fits.
    /// </summary>
    private void OnApplyEdit(List<CharacterEntity> original, List<CharacterEntity> target) {
        using (CollectionPool.Scope<List<CharacterEntity>> scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>()) {
            var standby = CharacterGroup();

            // A copy is iterated because OnRemove may change the live group.
            foreach (CharacterEntity characterEntity in standby.ToArray()) {
                if (!target.Contains(characterEntity))
                    OnRemove.Invoke(characterEntity);
            }

            // Read again so the add loop compares against membership after the removals.
            standby = CharacterGroup();
            foreach (CharacterEntity characterEntity in target) {
                if (!standby.Contains(characterEntity)) {
                    if (onAdd(characterEntity)) {
                        scope.Collection.Add(characterEntity);
                    }
                }
            }


            Refresh();
            //小人的UI部分
            if (scope.HasItem) {
                using (CollectionPool.Scope<List<(CharacterEntity, I_FollowableTarget)>> dictList = CollectionPool.GetCollectionScope<List<(CharacterEntity, I_FollowableTarget)>>()) {
                    foreach (var character in scope.Collection) {
                        dictList.Collection.Add((character, new FuncAgent(() => {
                            if (table.ElementDict.TryGetValue(character, out var com) && com) {
                                return com.transform.position;
                            }
                            else {
                                return new Vector3(-10000f, -10000f, -10000);
                            }
                        })));
                    }

                    if (dictList.HasItem)
                        Module<CharacterTalkModule>.Instance.PutCharactersToUI(this, dictList.Collection);
                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        // Only right clicks are handled, and they open the same menu as a right click on the
        // table.
        if (eventData.button == PointerEventData.InputButton.Right) {
            OnRightClickTable(eventData);
        }
    }

    /// <summary>
    /// Table removal callback; each element's data object is cast directly to CharacterEntity.
    /// </summary>
    private void RemoveElements(IList<IPutableComponent> elemens) {
        foreach (IPutableComponent putableComponent in elemens) {
            CharacterEntity characterEntity = (CharacterEntity) putableComponent.GetDataObject();
            OnRemove?.Invoke(characterEntity);
        }
    }

    /// <summary>
    /// Table drop callback: elements are added one by one through onAdd, so a drop larger than the
    /// free space adds only what fits, provided OnAdd inserts into the group.
    /// </summary>
    private void AddElements(IList<IPutableComponent> elemens) {
        using (CollectionPool.Scope<List<CharacterEntity>> scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>()) {
            foreach (IPutableComponent putableComponent in elemens) {
                CharacterEntity characterEntity = (CharacterEntity) putableComponent.GetDataObject();
                if (onAdd(characterEntity)) {
                    scope.Collection.Add(characterEntity);
                }
            }

            Refresh();
            if (scope.HasItem) {
                using (CollectionPool.Scope<List<(CharacterEntity, I_FollowableTarget)>> dictList = CollectionPool.GetCollectionScope<List<(CharacterEntity, I_FollowableTarget)>>()) {
                    foreach (var character in scope.Collection) {
                        dictList.Collection.Add((character, new FuncAgent(() => {
                            if (table.ElementDict.TryGetValue(character, out var com) && com) {
                                return com.transform.position;
                            }
                            else {
                                return new Vector3(-10000f, -10000f, -10000);
                            }
                        })));
                    }

                    if (dictList.HasItem)
                        Module<CharacterTalkModule>.Instance.PutCharactersToUI(this, dictList.Collection);
                }
            }
        }
    }

    /// <summary>
    /// Refuses once a positive MaxCount is reached: MaxCount 3 with 3 members returns false, while
    /// MaxCount -1 always passes. It returns true even when no OnAdd callback is set.
    /// </summary>
    private bool onAdd(CharacterEntity character) {
        if (MaxCount > 0 && CharacterGroup().Count >= MaxCount)
            return false;
        OnAdd?.Invoke(character);
        return true;
    }

    /// <summary>
    /// Sets the feedback frame to 1 if at least one dragged element can be put on the table and -1
    /// if none can; the end of the drag resets it to 0.
    /// </summary>
    private void OnCharacterBeginDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter) {
        bool anyPutable = false;
        foreach (IPutableComponent putableComponent in dragCharacter) {
            if (table.GetPutable(putableComponent).Item1) {
                anyPutable = true;
                break;
            }
        }

        dragCallBackFrame.SetState(anyPutable ? 1 : -1);
    }

    private void OnCharacterEndDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter) {
        dragCallBackFrame.SetState(0);
    }

    #endregion

    public void Refresh() {
        if (CharacterGroup != null) {
            // With a limit the title reads like Title(2/5); without one, Title(2).
            if (MaxCount > 0)
                table.titleText = $"{Title}({CharacterGroup().Count}/{MaxCount})";
            else
                table.titleText = $"{Title}({CharacterGroup().Count})";
            table.RefreshTable();
        }
    }

    /// <summary>
    /// Time of the last left click on a character slot in unscaled seconds, so double-click timing
    /// ignores Time.timeScale.
    /// </summary>
    private float lastSelectTime = 0;
    private CharacterGroupSelecterV2 selecter;

    [SerializeField] private I18nText SelectBoxTitleI18n = new("选择成员", "选择成员");
}
