/*
 * Shows one character slot in the UI and lets a character be dropped into it by drag. Refresh
 * draws the mostly static parts (title, name tip, portrait background, ability and job texts, or
 * the empty panel when no character is set), while Update redraws the satisfaction icon and
 * work-stress slider every frame. While the slot is enabled, it listens to the shared drag handler
 * and sets its drag frame by whether GetPutable accepts the dragged content. A drop goes through
 * PutData to the inherited PutCharacter. A double click on the icon selects the character on the
 * map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Reflection;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using Zennerix.CommonUI;
using TMPro;
using Zennerix.CharacterSystem;
using Zennerix;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using Cysharp.Text;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs;

public class UI_CharacterSlot_Single : SingleCharacterSlotUI, ICommonUIElementSlot
{
    /// <summary>
    /// A non-empty value replaces the localized title from titleI18n when Refresh runs.
    /// </summary>
    public string OverrideTitle { get; set; }

    [SerializeField]
    private I18nText titleI18n;

    private string alias;
    /// <summary>
    /// Each assignment unregisters the old alias from SceneObjectLibrary before registering the new
    /// one, so this property keeps the GameObject under at most one alias; null or empty only
    /// clears the old entry, and reassigning the same value removes and re-adds it.
    /// </summary>
    public string Alias
    {
        get
        {
            return alias;
        }
        set
        {
            if (!string.IsNullOrEmpty(alias))
            {
                SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
            }
            alias = value;

            if (!string.IsNullOrEmpty(alias))
            {
                SceneObjectLibrary.AddAliasEntities(alias, gameObject);
            }
        }
    }

    public TextMeshProUGUI Title_txt;

    public TipsBlock CharacterNametips;
    public Image Satisfaction_icon;
    public Image characterSex;
    public TextMeshProUGUI teacherTeachingAbilityValue;
    public TextMeshProUGUI teacherManagingAbilityValue;
    public TextMeshProUGUI teacherCultivatingAbilityValue;
    public TextMeshProUGUI teacherResearchingAbilityValue;
    /// <summary>
    /// When false, Refresh leaves the ability, job and staff-type texts untouched.
    /// </summary>
    public bool autoRefreshAbility = true;
    public TextMeshProUGUI JobTxt;
    public TextMeshProUGUI staffTypeTxt = null;
    public DragCallBackFrame dragCallBackFrame;
    public SampleSlider PressureSlider;

    /// <summary>
    /// GetPutable checks this first; while it is false, every drop is rejected.
    /// </summary>
    public bool isPutable;

    public RectTransform CharacterIsEmptyPanel;

    public TipsBlock tipsBlock;

    public UIEventAgent agent;

    public GameObject infoPanel;


    public bool ShowBroadcastWhenCanNotPut { get { return showBroadcastWhenCanNotPut; } }
    public bool showBroadcastWhenCanNotPut;

    protected override void Awake()
    {
        base.Awake();

        // The tips block pulls its content from this slot's inherited tips callbacks only when it
        // needs them.
        if (tipsBlock)
            tipsBlock.getTipsObject = GetTipsData;
        if (tipsBlock)
            tipsBlock.DestoryTipsObject = DestoryTipsData;


        if (agent)
        {
            agent.onPointerClick += OnClickIcon;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribing here and removing the same handlers in OnDisable keeps each enabled slot
        // registered once, and hidden slots ignore drags.
        if (SingletonMonoBehaviour<CommonUIDragHander>.Instance)
        {
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement += OnCharacterBeginDrage;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement += OnCharacterEndDrage;
        }

    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (SingletonMonoBehaviour<CommonUIDragHander>.Instance)
        {
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement -= OnCharacterBeginDrage;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement -= OnCharacterEndDrage;
        }

    }

    void OnCharacterBeginDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter)
    {
        (bool, string) putable = new(false, "");

        foreach (var content in dragCharacter)
        {
            if (GetPutable(dragCharacter).Item1)
            {
                putable.Item1 = true;
                break;
            }
        }

        if (dragCallBackFrame)
        {
            // 1 marks the frame as a valid drop target and -1 as invalid; OnCharacterEndDrage
            // resets it to the neutral 0.
            dragCallBackFrame.SetState(putable.Item1 ? 1 : -1);
        }

    }

    void OnCharacterEndDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> dragCharacter)
    {
        if (dragCallBackFrame)
        {
            dragCallBackFrame.SetState(0);
        }
    }

    float lastTime;
    void OnClickIcon(PointerEventData obj)
    {

        // Unscaled time keeps the 0.2 second double-click window working when the time scale is
        // changed or zero; clicks at 5.00 s and 5.15 s select the character, clicks at 5.00 s and
        // 5.30 s do not.
        if (Time.unscaledTime - lastTime < 0.2f)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(currentCharacter);
        }
        lastTime = Time.unscaledTime;




    }

    public override UnityEngine.GameObject GetUIPanel()
    {
        return this.gameObject;

    }

    /// <summary>
    /// Returns the occupying character as the slot's data object; GetPutable and PutData in turn
    /// expect a CharacterEntity from the dragged component's GetDataObject.
    /// </summary>
    public override object GetDataObject()
    {
        return currentCharacter;
    }

    public (bool, string) GetPutable(IReadOnlyList<IPutableComponent> contents)
    {
        // Only a single CharacterEntity that passes the inherited CheckCharacterCanPut is
        // accepted. Every rejection carries the same localized message, and acceptance returns a
        // null message.
        if (!isPutable) return (false, Framework.I18nMgr.GetText("无法放置"));
        if (contents.Count > 1) return (false, Framework.I18nMgr.GetText("无法放置"));

        var character = contents[0].GetDataObject() as CharacterEntity;
        if (character == null) return (false, Framework.I18nMgr.GetText("无法放置"));

        if (CheckCharacterCanPut(character))
        {
            return (true, null);
        }

        return (false, Framework.I18nMgr.GetText("无法放置"));
    }

    public override void Refresh()
    {
        base.Refresh();
        if (Title_txt)
            Title_txt.text = string.IsNullOrEmpty(OverrideTitle) ? titleI18n.GetText() : OverrideTitle;

        if (currentCharacter != null)
        {
            if (infoPanel)
            {
                infoPanel.SetActive(true);
            }

            if (CharacterNametips)
                CharacterNametips.OverrideTipsData = currentCharacter.CharacterInfo.CharacterName;
            if (characterSex != null)
                characterSex.sprite = currentCharacter.Job.portraitBG;

            if (CharacterIsEmptyPanel)
            {
                CharacterIsEmptyPanel.gameObject.SetActive(false);
            }

            if (autoRefreshAbility)
            {
                // The teaching, managing and researching rows appear only for teachers, while the
                // cultivating and job rows below read the job as Staff for every character.
                if (currentCharacter.Job is Teacher teacher)
                {
                    if (teacherTeachingAbilityValue != null)
                    {
                        teacherTeachingAbilityValue.transform.parent.gameObject.SetActive(true);
                        // Format "0" shows the value rounded to a whole number, so 72.6 becomes
                        // 73.
                        teacherTeachingAbilityValue.text = teacher.TeachingAbility.Value.ToString("0");
                    }

                    if (teacherManagingAbilityValue != null)
                    {
                        teacherManagingAbilityValue.transform.parent.gameObject.SetActive(true);
                        teacherManagingAbilityValue.text = teacher.GetAbilityValueText(StaffAbilityType.ManagingAbility);
                    }

                    if (teacherResearchingAbilityValue != null)
                    {
                        teacherResearchingAbilityValue.transform.parent.gameObject.SetActive(true);
                        teacherResearchingAbilityValue.text = teacher.GetAbilityValueText(StaffAbilityType.ResearchingAbility);
                    }
                }

                if (teacherCultivatingAbilityValue != null)
                {
                    teacherCultivatingAbilityValue.transform.parent.gameObject.SetActive(true);
                    Staff staff = currentCharacter.CharacterInfo.Job as Staff;
                    teacherCultivatingAbilityValue.text = staff.CultivatingAbility.Value.ToString("0");
                }

                if (JobTxt != null)
                {
                    JobTxt.transform.parent.gameObject.SetActive(true);

                    Staff staff = currentCharacter.CharacterInfo.Job as Staff;

                    string jobName;
                    // Falls back to the localized idle text when the staff member has no main job
                    // name.
                    JobTxt.text = staff.TryGetJobName(JobNumber.Main, out jobName) ? jobName : Framework.I18nMgr.GetText("空闲中");
                }

                if (staffTypeTxt)
                {
                    // Teachers show the text of the other category; everyone else shows their job
                    // name.
                    staffTypeTxt.text = currentCharacter.Job is Teacher ? TextTable.GetCategoryTypeText(CategoryType.other) : currentCharacter.Job.JobName;
                }
            }
        }
        else
        {
            // With no character, the name tip shows the localized unassigned text and the info
            // panel is swapped for the empty panel.
            if (CharacterNametips)
                CharacterNametips.OverrideTipsData = Framework.I18nMgr.GetText("未分配");
            if (CharacterIsEmptyPanel)
            {
                CharacterIsEmptyPanel.gameObject.SetActive(true);
            }

            if (infoPanel)
            {
                infoPanel.SetActive(false);
            }

        }
    }

    void Update()
    {
        // Polls every frame so the satisfaction icon and stress slider follow live values without
        // a Refresh call.
        RefreshCharacterData();
    }

    public void RefreshCharacterData()
    {
        if (currentCharacter != null)
        {
            // (Satisfaction + 100) / 40 sorts satisfaction into 40-point bands, and the icon shows
            // only in bands 0 and 1, that is, below -20. For example, -25 gives 75 / 40 = 1.875,
            // floored to 1, so it is shown; -20 gives exactly 2, so it is hidden.
            if (Satisfaction_icon != null && Mathf.FloorToInt((currentCharacter.CharacterInfo.Satisfaction + 100) / 40f) < 2) //糟糕以及以下
            {
                Satisfaction_icon.gameObject.SetActive(true);
                Satisfaction_icon.sprite = SpriteTable.GetSatisfactionIcon(currentCharacter.CharacterInfo.Satisfaction);
            }
            else
            {
                if (Satisfaction_icon)
                    Satisfaction_icon.gameObject.SetActive(false);
            }
            //PressureSlider
            if (currentCharacter.TryGetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress,out var workstress))
            {
                // The slider appears only for characters that have a WorkStress property, and it
                // mirrors that property's value.
                if (PressureSlider) PressureSlider.gameObject.SetActive(true);
                if (PressureSlider) PressureSlider.value = workstress.Value;
            }
            else
            {
                if (PressureSlider) PressureSlider.gameObject.SetActive(false);
            }
        }
    }

    public void PutData(IPutableComponent contents)
    {
        // This is a hard cast, so the content is expected to have passed GetPutable, which turns
        // away anything that is not a CharacterEntity.
        var character = (CharacterEntity)contents.GetDataObject();
        PutCharacter(character);
    }
}
