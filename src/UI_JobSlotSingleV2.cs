/*
 * Shows one job slot of an organization as a UI card: the assigned character's name, portrait,
 * satisfaction, management stress, ability blocks and certificate progress, or an empty state when
 * nobody holds the slot. SetData binds a SingleJobSlot and subscribes to its member and name
 * events, so Refresh redraws the card when they fire. Update redraws only the satisfaction and
 * stress parts every frame. A character reaches the slot either by being picked in a select box
 * anchored at SelectBoxPovit or by being dropped as a dragged card, and both routes go through
 * CheckCharacterCanPut before PutCharacter assigns it. OnDisable forgets the bound slot, so
 * SetData must run again after the card is re-enabled before anything is shown.
 */
using FrameworkNs.UtilitiesNs;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_JobSlotSingleV2 : CommonUIElement, ICommonUIElementSlot
{
    /// <summary>
    /// Anchor that the character select box is attached to in OpenSelectList.
    /// </summary>
    public Transform SelectBoxPovit;
    
    /// <summary>
    /// Slot currently shown. It is null until SetData and again after OnDisable, and most methods
    /// either return early on null or rely on it being set.
    /// </summary>
    SingleJobSlot currentJobSlot;
    public SingleJobSlot CurrentJobSlot => currentJobSlot;
    public TMPro.TextMeshProUGUI Title_txt;
    public TMPro.TextMeshProUGUI CharacterName;
    public TipsBlock CharacterNameText;
    public TMPro.TextMeshProUGUI PressureLevel;
    public UnityEngine.UI.Image Satisfaction_icon;
    public UnityEngine.UI.Image CharacterIcon;
    public Image characterSex;
    public TipsBlock PressureValueTips;
    public DragCallBackFrame dragCallBackFrame;


    public UnityEngine.UI.Image StressIcon;

    public SampleSlider PressureSlider;
    public UnityEngine.RectTransform CharacterIsEmptyPanel;

    /// <summary>
    /// Reset to true on every OnEnable and exposed read-only through the property below.
    /// </summary>
    public bool showBroadcastWhenCanNotPut;
    public bool ShowBroadcastWhenCanNotPut => showBroadcastWhenCanNotPut;

    public GameObject PressurePanel;

    /// <summary>
    /// Master switch for GetPutable: when false, every drop is refused before the contents are
    /// looked at.
    /// </summary>
    public bool isPutable;

    /// <summary>
    /// Raised with the new character after PutCharacter, and with null from CleanData.
    /// </summary>
    public Action<CharacterEntity> onSetCharacter;
    public UnityEngine.UI.Button EmptyButton;
    public UnityEngine.UI.Button CharacterSlotPanel;

    public Action onClickCharacter;
    public Action onClickEmptySlot;
    public TipsBlock tipsBlock;
    public GameObject crewButton;
    public ButtonEvent buttonEvent;

    /// <summary>
    /// Both containers are created lazily in Refresh on first use, reused afterwards, and parented
    /// under the right panel.
    /// </summary>
    private SimpleElementContainer<JobSlotAbilityBlock> jobSlotAbilityBlocks;
    private SimpleElementContainer<CertificateProgress> certificateProgressBlocks;

    /// <summary>
    /// Routes the base element's drag callbacks to this class's drag handlers. The rename button is
    /// optional and is only wired when assigned.
    /// </summary>
    private void Awake()
    {
        OnBeginDragCall = OnElementBeginDrag;
        OnDragCall = OnElementDrag;
        OnEndDragCall = OnElementEndDrag;
        if (renameButton)
        {
            renameButton.onClick.AddListener(OnClickChangeName);
        }
    }


    /// <summary>
    /// Opens a message box with an input field prefilled with the slot's current name. Confirming
    /// writes the typed text as the slot's override name.
    /// </summary>
    public void OnClickChangeName()
    {
        if (currentJobSlot == null) return;

        string title = Framework.I18nMgr.GetText("职位名称修改");
        string textFromTable = Framework.I18nMgr.GetText("请键入新的职位名称");

        // Declared before the call so the confirm lambda can capture it. The lambda only runs
        // after NewBox has returned, so the variable is set by then.
        CommonMessageBox box = null;
        box = CommonMessageBox.NewBox(title, textFromTable, "I_icon_dispatch_00", new List<CommonButton.CommonButtonConfig>()
        {CommonButton.NewConfirmConfigPositive(()=>{ currentJobSlot.SetOverwrideName(box.GetInputFieldText()); }),CommonButton.NewCancelConfig() }, true, null, "CommonMessageBox_Rename", false, true, 999f);

        string title2 = Framework.I18nMgr.GetText("职位名称");
        string placeHolder = Framework.I18nMgr.GetText("输入内容...");
        box.InitInputField(title2, placeHolder, currentJobSlot.GetJobSlotName());
    }

    #region UI
    /// <summary>
    /// Subscribes to the global drag handler and to certificate completion. Refresh does nothing
    /// here unless a slot is still bound, and none is bound after OnDisable has cleared it.
    /// </summary>
    private void OnEnable()
    {
        SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement += OnCharacterBeginDrage;
        SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement += OnCharacterEndDrage;
        showBroadcastWhenCanNotPut = true;
        Module<CultivationModule>.Instance.OnStuffCompleteCertification += RefreshCertification;
        Refresh();
    }

    /// <summary>
    /// Any staff member completing any certificate redraws this card, because the certificate
    /// progress rows may change. The arguments are not inspected.
    /// </summary>
    private void RefreshCertification(Staff arg1, CertificateItem arg2)
    {
        Refresh();
    }

    /// <summary>
    /// Undoes the subscriptions made in OnEnable and SetData, closes this slot's select box and
    /// forgets the slot. The singletons are null-checked because they may already be gone during
    /// teardown.
    /// </summary>
    private void OnDisable()
    {
        if (Module<CultivationModule>.Instance != null)
        {
            Module<CultivationModule>.Instance.OnStuffCompleteCertification -= RefreshCertification;
        }

        SelectBox.CloseSelectBox(currentJobSlot);
        if (SingletonMonoBehaviour<CommonUIDragHander>.Instance != null)
        {
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement -= OnCharacterBeginDrage;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement -= OnCharacterEndDrage;
        }
        if (currentJobSlot != null)
        {
            currentJobSlot.OnMemberChanged -= Refresh;
            currentJobSlot.OnJobNameChanged -= Refresh;
            currentJobSlot = null;
        }
    }
    /// <summary>
    /// Lights the drop frame while any drag is in progress: state 1 when the dragged list passes
    /// GetPutable, -1 otherwise. An empty list skips the loop and gives -1.
    /// </summary>
    private void OnCharacterBeginDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter)
    {
        (bool isPut, string Reason) = (false, "");
        foreach (var i in dragCharacter)
        {
            (bool isPutable, string reason) = GetPutable(dragCharacter);
            if (isPutable)
            {
                isPut = true;
                break;
            }
        }
        dragCallBackFrame.SetState(isPut ? 1 : -1);
    }
    /// <summary>
    /// Any drag ending resets the frame to its neutral state 0, whether or not the drop landed
    /// here.
    /// </summary>
    private void OnCharacterEndDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter)
    {
        dragCallBackFrame.SetState(0);
    }
    public UnityEngine.UI.Button renameButton;
    public TMPro.TextMeshProUGUI requirementTitle;
    public RectTransform certificateRoot;

    public SimplePropertyBlock abilityBlock;
    [SerializeField] ProjectSchoolNs.RedPointNs.RedPointDisplay redPointDisplay;
    public RectTransform right;
    /// <summary>
    /// Binds a slot and rebuilds everything that depends on it. The previous slot's handlers are
    /// removed first, so an old slot can no longer trigger Refresh on this card.
    /// </summary>
    public void SetData(SingleJobSlot jobSlot)
    {
        if (currentJobSlot != null)
        {
            currentJobSlot.OnMemberChanged -= Refresh;
            currentJobSlot.OnJobNameChanged -= Refresh;
        }

        currentJobSlot = jobSlot;

        if (redPointDisplay)
        {
            // Red point key built from the organization id and the slot id. With no organization
            // the key is null.
            redPointDisplay.FullName = currentJobSlot.Organization != null ? $"Organization.State.{currentJobSlot.Organization.Id}.1.NoMember.{currentJobSlot.Id}" : null;
        }

        // RemoveAllListeners stops repeated SetData calls from stacking click handlers on the
        // empty button.
        EmptyButton.onClick.RemoveAllListeners();
        EmptyButton.onClick.AddListener(() => { OpenSelectList(); onClickEmptySlot?.Invoke(); });
        CharacterSlotPanel.gameObject.GetComponent<UIEventAgent>().onPointerClick = OnClickPanel;
        CharacterSlotPanel.gameObject.GetComponent<TipsBlock>().getTipsObject = GetTips;
        CharacterSlotPanel.gameObject.GetComponent<TipsBlock>().DestoryTipsObject = DestroyTips;
        EmptyButton.gameObject.GetComponent<UIEventAgent>().onPointerClick = OnClickPanel;

        // Removing before adding keeps exactly one subscription even when the same slot is bound
        // twice.
        currentJobSlot.OnMemberChanged -= Refresh;
        currentJobSlot.OnMemberChanged += Refresh;
        currentJobSlot.OnJobNameChanged -= Refresh;
        currentJobSlot.OnJobNameChanged += Refresh;

        Refresh();

        tipsBlock.getTipsObject = GetTips;
        tipsBlock.DestoryTipsObject = DestroyTips;
        // The alias depends on the slot name. Toggling enabled makes Unity run the component's
        // OnDisable and OnEnable, so the component goes through those callbacks again with the new
        // alias.
        buttonEvent.AliasEntities = "JobSlot_" + jobSlot.JobSlotNameI18n.Value;
        buttonEvent.enabled = false;
        buttonEvent.enabled = true;


        if(requirementTitle) requirementTitle.gameObject.SetActive(false);

        // Certificate badges are destroyed and recreated on every SetData. Ids without certificate
        // data get no badge. The requirement title is shown only when at least one certificate is
        // required or an ability requirement exists.
        Helpers.DestroyAllChild(certificateRoot);
        if (jobSlot.certificateNeeded?.Length > 0)
        {
            if (requirementTitle) requirementTitle.gameObject.SetActive(true);
            foreach (var i in jobSlot.certificateNeeded)
            {
                if (Module<CultivationModule>.Instance.TryGetCertificateData(i, out var vauuu))
                {
                    Zennerix.ObjectTable.GetUIDataInstanceComponment<TechnologyCertificateBlock>("TechnologyCertificateBlock2_Tiny", UILayer.MiddleUI, certificateRoot).SetData(vauuu);
                }
            }
        }

        if (abilityBlock)
        {
            // The ability block is hidden when the slot has no ability requirement; otherwise it
            // shows the required type and minimum.
            abilityBlock.gameObject.SetActive(jobSlot.needAbility);
            if (jobSlot.needAbility)
            {
                abilityBlock.SetStaffAbility(jobSlot.abilityType, jobSlot.minAbility);
                requirementTitle.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A left double click (clickCount 2 or more) on an occupied slot selects the holder on the map
    /// and focuses on it. Any other left click, including a double click on an empty slot, opens
    /// the select list. A right click removes the holder.
    /// </summary>
    public void OnClickPanel(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if ( currentJobSlot.Character != null && eventData.clickCount >= 2)
            {
                var a = currentJobSlot.Character;
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(a);
                a.Focus(0.1f);
            }
            else
            {
                OpenSelectList();
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            RelieveCharacter();
        }
    }

    /// <summary>
    /// The drop sound only plays when someone was assigned, but the slot's RelieveCharacter is
    /// called either way, with null for an empty slot. The select list then opens so a replacement
    /// can be chosen.
    /// </summary>
    public void RelieveCharacter()
    {
        if (currentJobSlot.Character != null)
        {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
        }
        currentJobSlot.RelieveCharacter(this.currentJobSlot.Character);
        Refresh();
        OpenSelectList();
    }

    /// <summary>
    /// An occupied slot reuses the shared CharacterTips instance, filled with the holder. An empty
    /// slot gets a plain text tip with the unassigned label.
    /// </summary>
    private GameObject GetTips()
    {
        if (currentJobSlot.Character != null)
        {
            CharacterTips.Instance.SetData(currentJobSlot.Character);
            CharacterTips.Instance.gameObject.SetActive(true);
            return CharacterTips.Instance.gameObject;
        }
        return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("未分配"));
    }
    /// <summary>
    /// Tips are hidden and parked under the top group rather than destroyed, which keeps the shared
    /// CharacterTips instance available for the next hover.
    /// </summary>
    private void DestroyTips(GameObject obj)
    {
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(UI_Main.Instance.TopGroup);
    }
    

    /// <summary>
    /// Candidates for the select box are characters of the slot's suitable group that pass its
    /// offer condition and are not already members. The member set comes from a pool and is
    /// recycled before returning.
    /// </summary>
    private List<CharacterEntity> GetCharacterPool()
    {        
        var characterCollection = CharacterFinder.GetSuitableGroup(currentJobSlot.SuitableGroupType);

        var result = new List<CharacterEntity>();

        var excepted = currentJobSlot.GetMembers().ToPoolHashSet();
        foreach (var i in characterCollection)
        {
            // The condition is fetched once per character. A null condition admits everyone.
            var cond = currentJobSlot.GetOfferCondition();
            if (cond != null && !cond.CheckCondition(i).Item1) continue;
            if (excepted.Contains(i)) continue;
            result.Add(i);
        }
        excepted.Recycle();
        return result;
    }
    /// <summary>
    /// GetOrCreateSelectBox is keyed by the slot, so each slot has one box at a time. Events are
    /// wired and data set only when it reports a newly created box; an existing box is just
    /// refreshed. The pool is passed as a method rather than a list, so the box calls it itself.
    /// </summary>
    public void OpenSelectList()
    {
        if (SelectBox.GetOrCreateSelectBox<CharacterSelectBoxV2>(currentJobSlot, "CharacterSelectBox", out var newSelectBox ))
        {
            newSelectBox.ElementAliasEntities = buttonEvent.AliasEntities;
            newSelectBox.OnClickEmpty += OpenRecruitPanel;
            newSelectBox.OnSelectItems += OnSelectBoxCharacter;
            newSelectBox.Init(currentJobSlot.SelecterFilters);

            newSelectBox.UpdateTitle(Framework.I18nMgr.GetText("选择") + " " + currentJobSlot.GetJobSlotName());
            newSelectBox.OnClickRecruit += ClickRecruit;
            newSelectBox.ShowRecruitBtn = true;

            // Ability columns are only configured when the box's table is a CharacterTableBox and
            // the slot requires an ability.
            if (newSelectBox.TableBox is CharacterTableBox characterBox)
            {
                characterBox.SetJobSlot(currentJobSlot);
                if (currentJobSlot.needAbility)
                {
                    characterBox.SetAbilityType(currentJobSlot.abilityType,currentJobSlot.minAbility);
                }
            }

            newSelectBox.SetData(GetCharacterPool, currentJobSlot.ClassifyType, currentJobSlot.certificateNeeded);
        }
        else
        {
            newSelectBox.RefreshBox();
        }
        // Unity's null check skips anchoring when no box came back.
        if (newSelectBox) newSelectBox.SetTarget(SelectBoxPovit);
    }

    /// <summary>
    /// Clears the map selection and opens the recruit panel matching the slot's group. All shares
    /// the student panel and AllStaff shares the other-staff panel; any other value opens nothing.
    /// </summary>
    private void ClickRecruit()
    {
        if (currentJobSlot == null) return;

        var slot = currentJobSlot;
        Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();

        switch (slot.SuitableGroupType)
        {
            case SuitableGroupType.All:
                UI_Main.OpenStudentRecruitPanel();
                break;
            case SuitableGroupType.Students:
                UI_Main.OpenStudentRecruitPanel();
                break;
            case SuitableGroupType.Teachers:
                UI_Main.OpenTeacherRecruitPanel();
                break;
            case SuitableGroupType.OtherStaff:
                UI_Main.OpenOtherStaffRecruitPanel();
                break;
            case SuitableGroupType.AllStaff:
                UI_Main.OpenOtherStaffRecruitPanel();
                break;
        }
    }

    /// <summary>
    /// Only the first selected character is considered, and only if CheckCharacterCanPut accepts
    /// it; the drop sound plays on success. The box is refreshed in every case so its list reflects
    /// the current membership.
    /// </summary>
    private void OnSelectBoxCharacter(IReadOnlyList<CharacterEntity> obj)
    {
        if (obj != null && obj.Count > 0 && CheckCharacterCanPut(obj[0]).canPut == true)
        {
            if (obj[0] != null)
            {
                PutCharacter(obj[0]);
                Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
            }
        }
        SelectBox.RefreshSelectBox(currentJobSlot); 
    }

    /// <summary>
    /// Recruit panel opened from the select box's empty entry, kept so its close listener can be
    /// removed later.
    /// </summary>
    UIPanelBase RucruitPanel;
    /// <summary>
    /// Unlike ClickRecruit, only Students, Teachers and OtherStaff open a panel here; All and
    /// AllStaff do nothing. The opened panel reports its closing back to this card.
    /// </summary>
    private void OpenRecruitPanel()
    {
        switch (currentJobSlot.SuitableGroupType)
        {
            case SuitableGroupType.Students:
                RucruitPanel = UI_Main.OpenStudentRecruitPanel();
                RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                break;
            case SuitableGroupType.Teachers:
                RucruitPanel = UI_Main.OpenTeacherRecruitPanel();
                RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                break;
            case SuitableGroupType.OtherStaff:
                RucruitPanel = UI_Main.OpenOtherStaffRecruitPanel();
                RucruitPanel.OnClose.AddListener(OnRucruitPanellClose);
                break;
        }
    }
    /// <summary>
    /// Unsubscribes, then reopens the select list after a 0.01 second game-time delay, so the list
    /// is rebuilt only after the panel has closed.
    /// </summary>
    private void OnRucruitPanellClose()
    {
        RucruitPanel.OnClose.RemoveListener(OnRucruitPanellClose);
        Singleton<TimerManager>.Instance.AddDelayCall(0.01f, TimeMode.GameTime, OpenSelectList);
    }

    

    public override UnityEngine.GameObject GetUIPanel()
    {
        return gameObject;
    }

    /// <summary>
    /// Null when no slot is bound or the slot is empty.
    /// </summary>
    public override object GetDataObject()
    {
        return currentJobSlot?.Character;
    }



    /// <summary>
    /// Checks run in order: the isPutable switch, then more than one item, then whether the single
    /// item's data is a character. The character's own eligibility comes from CheckCharacterCanPut.
    /// The string carries the localized reason.
    /// </summary>
    public (bool, string) GetPutable(IReadOnlyList<IPutableComponent> contents)
    {
        if (isPutable == false)
        {
            return new (false, Framework.I18nMgr.GetText("该组件无法放置"));
        }
        if (contents.Count > 1)
        {
            return new (false, Framework.I18nMgr.GetText("对象不止一个"));
        }
        if (contents[0].GetDataObject() is CharacterEntity chara)
        {
            return CheckCharacterCanPut(chara);
        }

        return new (false, Framework.I18nMgr.GetText("对象不是人"));
    }
    /// <summary>
    /// Collects every failing reason instead of stopping at the first, and concatenates the reasons
    /// with no separator.
    /// </summary>
    private (bool canPut, string totalReason) CheckCharacterCanPut(CharacterEntity character)
    {
        bool canPutAll = true;
        string totalReason = "";
        var offerCondition = currentJobSlot.GetOfferCondition();
        if (offerCondition != null)
        {
            (bool result, string tips) = offerCondition.CheckCondition(character);
            totalReason += tips;
            if (result == false)
            {
                canPutAll = false;
            }
        }
        if (currentJobSlot.certificateNeeded.IsNotNullOrEmpty())
        {
            foreach (var i in currentJobSlot.certificateNeeded)
            {
                // This check sits inside the loop, so a non-Staff character given a slot that
                // needs two certificates gets the not-a-teacher text appended twice and the result
                // false.
                if (character.Job is not Staff staff)
                {
                    totalReason += Framework.I18nMgr.GetText("对象不是教师");
                    canPutAll = false;
                }
                else if (Module<CultivationModule>.Instance.TryGetCertificateData(i, out var cd))
                {
                    // A certificate id without data in the cultivation module is skipped and does
                    // not block the character. Otherwise the staff must have that certificate, and
                    // the missing certificate's name is appended.
                    if(staff.HasCertificateFunction(i) == false)
                    {
                        totalReason += Framework.I18nMgr.GetText("没有") + cd.GetCertificateName();
                        canPutAll = false;
                    }
                }                
            }
        }
        return (canPutAll, totalReason);
    }

    /// <summary>
    /// Redraws the whole card from the bound slot. With a holder it fills the name, portrait and
    /// background, shows the right panel and crew button, and rebuilds the ability and certificate
    /// rows. Without one it shows the empty panel and hides the rest. Both paths end in
    /// RefreshCharacterData.
    /// </summary>
    public void Refresh()
    {
        if (currentJobSlot == null)
        {
            return;
        }


        Title_txt.text = currentJobSlot.GetJobSlotName();

        if (currentJobSlot.Character != null)
        {
            PressurePanel.SetActive(true);
            PressureValueTips.gameObject.SetActive(true);

            // The background sprite comes from the holder's job.
            if (characterSex) characterSex.sprite = currentJobSlot.Character.Job.portraitBG;
            CharacterName.text = currentJobSlot.Character.CharacterInfo.CharacterName;
            if (CharacterNameText)
            {
                CharacterNameText.OverrideTipsData = currentJobSlot.Character.CharacterInfo.CharacterName;
            }
            CharacterIcon.sprite = currentJobSlot.Character.CharacterInfo.Icon;
            CharacterIsEmptyPanel.gameObject.SetActive(false);
            right.gameObject.SetActive(true);
            crewButton.gameObject.SetActive(true);

            CharacterProfession profession = currentJobSlot.Character.Job;
            // Only abilities that the holder's profession actually has get a block. Each block is
            // moved to first sibling as it is placed, so they end up in reverse order: abilities
            // A, B, C display as C, B, A, above anything already under right.
            if (currentJobSlot.abilityToShow != null && currentJobSlot.abilityToShow.Length > 0)
            {
                if (jobSlotAbilityBlocks == null)
                    jobSlotAbilityBlocks = new SimpleElementContainer<JobSlotAbilityBlock>(Zennerix.ObjectTable.GetUIPrefab<JobSlotAbilityBlock>(""),
                        right);
                using var scope = jobSlotAbilityBlocks.InitVisibleElementByScope();

                foreach (var abilityType in currentJobSlot.abilityToShow)
                {
                    if (profession.TryGetAbility(abilityType, out var property))
                    {
                        var jobslot = scope.TakeOne();
                        jobslot.transform.SetAsFirstSibling();
                        // The slot's required ability gets the slot and profession so the block
                        // can compare against the requirement. Other abilities just show their
                        // value, with 0 as the last argument.
                        if (currentJobSlot.needAbility && abilityType == currentJobSlot.abilityType)
                        {

                            jobslot.SetData(currentJobSlot, profession);
                        }
                        else
                        {
                            jobslot.SetData(abilityType, profession.GetAbilityValueFromType(abilityType), 0);
                        }
                    }
                }
            }
            else
            {
                jobSlotAbilityBlocks?.HideAll();
            }

            // Certificate progress is only shown for Staff holders. Rows are appended as last
            // siblings, below the ability blocks, one per entry returned for this slot and staff,
            // and each row receives the slot together with that entry.
            if (profession is Staff staff)
            {
                var cd = Module<CultivationModule>.Instance.GetJobSlotCertificateData(currentJobSlot, staff);
                if (cd is not null && cd.Count > 0)
                {
                    if (certificateProgressBlocks == null)
                        certificateProgressBlocks = new(Zennerix.ObjectTable.GetUIPrefab<CertificateProgress>(""), right);
                    using var scope = certificateProgressBlocks.InitVisibleElementByScope();

                    foreach (var i in cd)
                    {
                        var a = scope.TakeOne();
                        a.transform.SetAsLastSibling();
                        a.SetData((currentJobSlot, i));
                    }
                }
                else
                {
                    certificateProgressBlocks?.HideAll();
                }
            }
            else
            {
                certificateProgressBlocks?.HideAll();
            }
        }
        else
        {            
            CharacterName.text = Framework.I18nMgr.GetText("未分配");
            if (CharacterNameText)
            {
                CharacterNameText.OverrideTipsData = Framework.I18nMgr.GetText("未分配");
            }
            CharacterIsEmptyPanel.gameObject.SetActive(true);
            right.gameObject.SetActive(false);
            crewButton.gameObject.SetActive(false);
            PressurePanel.SetActive(false);
            PressureValueTips.gameObject.SetActive(false);
            jobSlotAbilityBlocks?.HideAll();
            certificateProgressBlocks?.HideAll();
        }
        RefreshCharacterData();
    }

    /// <summary>
    /// Satisfaction and stress can change while the card is open, so they are redrawn every frame.
    /// The rest of the card waits for slot events.
    /// </summary>
    private void Update()
    {
        if (currentJobSlot == null) return;
        RefreshCharacterData();
    }

    /// <summary>
    /// Callers must have checked that a slot is bound. It updates only the holder's satisfaction
    /// icon and stress display, and does nothing for an empty slot.
    /// </summary>
    public void RefreshCharacterData()
    {
        if (currentJobSlot.Character != null)
        {
            // The icon appears only for low satisfaction: (Satisfaction + 100) / 40 must floor
            // below 2, which means Satisfaction below -20. For example, -21 gives 79 / 40, floored
            // to 1, so the icon shows; -20 gives exactly 2 and hides it.
            if (Satisfaction_icon != null && Mathf.FloorToInt((currentJobSlot.Character.CharacterInfo.Satisfaction + 100) / 40) < 2)
            {
                Satisfaction_icon.gameObject.SetActive(true);
                Satisfaction_icon.sprite = SpriteTable.GetSatisfactionIcon(currentJobSlot.Character.CharacterInfo.Satisfaction);
            }
            else
            {
                if (Satisfaction_icon) Satisfaction_icon.gameObject.SetActive(false);
            }
            // Stress is shown only for regulator slots whose holder has a WorkStress property. The
            // stage picks the text, color and one of five icons, with VeryGood and Good sharing
            // the first icon.
            if (currentJobSlot.isRegulator && currentJobSlot.Character.TryGetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress, out var workStress))
            {
                PressurePanel.gameObject.SetActive(true);
                if (PressureSlider) PressureSlider.value = workStress.Value;

                switch (workStress.WorkStressStageEnum)
                {
                    case WorkStressStageEnum.VeryGood:
                        PressureLevel.text = Framework.I18nMgr.GetText("游刃有余");
                        PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00"); break;
                    case WorkStressStageEnum.Good:
                        PressureLevel.text = Framework.I18nMgr.GetText("轻松");
                        PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00"); break;
                    case WorkStressStageEnum.Normal:
                        PressureLevel.text = Framework.I18nMgr.GetText("一般");
                        PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_01"); break;
                    case WorkStressStageEnum.Bad:
                        PressureLevel.text = Framework.I18nMgr.GetText("中度压力");
                        PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_02"); break;
                    case WorkStressStageEnum.VeryBad:
                        PressureLevel.text = Framework.I18nMgr.GetText("重度压力");
                        PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_03"); break;
                    case WorkStressStageEnum.Crash:
                        PressureLevel.text = Framework.I18nMgr.GetText("崩溃");
                        PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_04"); break;
                }
                // Value is treated as a fraction: 0.456 becomes 45.6 with one decimal, followed by
                // a percent sign.
                PressureValueTips.OverrideTipsData = Framework.I18nMgr.GetText("当前管理压力：") + (workStress.Value * 100).ToString("0.0") + "%";

            }
            else
            {
                // Non-regulator slots, or holders without WorkStress, show zero stress and the
                // no-management text.
                PressureSlider.value = 0;
                PressureLevel.text = Framework.I18nMgr.GetText("无需管理");
                PressureLevel.color = ColorPlatteUtil.GetMainColor(LevelRank.veryhigh);
                PressureValueTips.OverrideTipsData = Framework.I18nMgr.GetText("无管理压力");
            }
        }
    }
    #endregion
    #region 放置角色
    /// <summary>
    /// The explicit cast throws if the data object is not a CharacterEntity; GetPutable rejects
    /// such contents.
    /// </summary>
    public void PutData(IPutableComponent contents)
    {
        var characterCom = (CharacterEntity)(contents).GetDataObject();
        PutCharacter(characterCom);
    }

    /// <summary>
    /// Assigns the character to the slot, notifies listeners and redraws. It then hands the
    /// character to the talk module, with this card's transform as the follow target.
    /// </summary>
    public void PutCharacter(CharacterEntity currentCharacter)
    {
        currentJobSlot.SetupCharacter(currentCharacter, false);
        onSetCharacter?.Invoke(currentCharacter);
        Refresh();
        Module<CharacterTalkModule>.Instance.PutCharactersToUI(this, new List<(CharacterEntity, I_FollowableTarget)>()
        {
            (currentCharacter, new TransformAgent(transform))
        });
    }
    #endregion

    public object GetContent()
    {
        return currentJobSlot.Character;
    }

    /// <summary>
    /// Only notifies listeners with null and redraws; it does not change the slot itself.
    /// </summary>
    public void CleanData(CommonUIElement contents)
    {
        onSetCharacter?.Invoke(null);
        Refresh();
    }
    #region 格子拖动逻辑
    /// <summary>
    /// Lets the holder's card be dragged out of this slot; OnElementBeginDrag checks it.
    /// </summary>
    public bool CanDrag;
    [EventRef]
    public string BeginDragAudio;
    [EventRef]
    public string EndDragAudio_Sufcess;
    [EventRef]
    public string EndDragAudio_Faild;
    /// <summary>
    /// Set when a drag starts from this card and cleared on every left-button end. Move and end
    /// events are forwarded to the drag handler only while it is set.
    /// </summary>
    bool isDragging = false;
    /// <summary>
    /// Starts a drag only for a selectable element, with the left button, with CanDrag set, and
    /// when the element holds character data. A small character card and a drag root are
    /// instantiated and passed to the shared drag handler, and the event is then marked as used.
    /// </summary>
    public void OnElementBeginDrag(PointerEventData eventData, ICommonUIElement element)
    {
        if (element.Selectable == false)
        {
            return;
        }

        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (CanDrag == false)
        {
            return;
        }

        var characterCom = element.GetDataObject() as CharacterEntity;
        if (characterCom == null)
        {
            return;
        }
        isDragging = true;
        var items = new List<CommonUIElement>();
        var pref = Zennerix.ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCardSmall", UILayer.MiddleUI);

        pref.SetData(characterCom);
        pref.AliasEntities = "";
        items.Add(pref);
        var PrefabOfDragRoot = Zennerix.ObjectTable.GetUIDataInstance("CharacterCardSmallDragRoot", UILayer.MiddleUI);
        SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageBegin(this, items, eventData, PrefabOfDragRoot);

        if (items.Count > 0)
        {
            isDragging = true;
            Singleton<AudioManager>.Instance.PlayOneShot(BeginDragAudio);
        }

        eventData.Use();
    }

    /// <summary>
    /// Forwards movement to the shared handler, with this card as the only source element.
    /// </summary>
    public void OnElementDrag(PointerEventData eventData, ICommonUIElement element)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (isDragging)
        {
            UI_JobSlotSingleV2[] pass = new UI_JobSlotSingleV2[] { this };
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDragging(this, pass, eventData);
        }
    }
    /// <summary>
    /// Ends the drag through the shared handler, plays the success sound and redraws the card after
    /// the drop.
    /// </summary>
    public void OnElementEndDrag(PointerEventData eventData, ICommonUIElement element)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (isDragging)
        {
            UI_JobSlotSingleV2[] pass = new UI_JobSlotSingleV2[] { this };
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageEnd(this, pass, eventData);

            Singleton<AudioManager>.Instance.PlayOneShot(EndDragAudio_Sufcess);
            Refresh();
        }
        isDragging = false;
    }
    #endregion
}
