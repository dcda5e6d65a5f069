/*
 * Shows an inspector panel for one Character: name, portrait, job, organization, daily fee or
 * salary, management difficulty and a mark toggle, with buttons to rename, focus the camera, jump
 * to a class or organization, and step to the previous or next character of a list. SetData hands
 * the character to the base class, whose data field the other methods read. It then looks up the
 * live CharacterEntity by Id and sets button availability and visible rows by job. Update redraws
 * text and colors from data each frame and once straight from SetData. Awake wires the buttons and
 * subscribes RefreshMarkState to the shared mark-changed event, which OnDestroy removes.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICharacterEnityDataWidget : UIInfoWidget<Character>
{
    public TextMeshProUGUI curCharacterNameTex;
    public GameObject      commonTitleGroup;
    public GameObject      renameTitleGroup;
    private string curNameSave;

    public Image                    characterIcon;
    public Image                    iconBg;
    public Image                    typeIcon;
    public RenameWidget             RenameWidget;
    public TextMeshProUGUI          organizationBelongTex;
    public TextMeshProUGUI          natureTex;
    public TextMeshProUGUI          orgTitle;
    public TipsBlock                orgTitleTips;
    public TextMeshProUGUI          natureTitle;
    public TipsBlock                natureTitleTips;
    public Button                   ReName_btn;
    public Button                   Focous_btn;
    public Button                   Mark_btn;
    public GameObject               MarkIcon;
    public GameObject               unMarkIcon;
    public TipsBlock                MarkTitleTips;

    [SerializeField]
    private TextMeshProUGUI levelText;
    [SerializeField]
    private Image           levelBG;
    [SerializeField]
    private TextMeshProUGUI salaryText;
    [SerializeField]
    private TextMeshProUGUI salaryTitleText;
    [SerializeField]
    private TipsBlock       salaryTitleTextTips;
    [SerializeField]
    private Button          jumpToClass;
    [SerializeField]
    private Button          jumpToBelong;
    [SerializeField]
    private TextMeshProUGUI managementAbilityText;
    [SerializeField]
    private TextMeshProUGUI managementDifficultText;
    

    [SerializeField]
    private Image           managementDifficultBG;

    

    /// <summary>
    /// World entity for data, or null when CharacterModule has none for its Id. Focous and Mark do
    /// not check it; they depend on SetData and RefreshMarkState disabling their buttons while it
    /// is null.
    /// </summary>
    private CharacterEntity characterEntity;

    [SerializeField]
    private Button lastCharacter;
    [SerializeField]
    private Button nextCharacter;

    private void Awake()
    {
        ReName_btn.onClick.AddListener(Rename);
        Mark_btn.onClick.AddListener(Mark);
        jumpToClass.onClick.AddListener(OnClickJumpToClass);
        jumpToBelong.onClick.AddListener(OnClickJumpToBelong);

        // The tooltip sits on the parent of the difficulty text and is only hooked when that
        // parent has a TipsBlock. Its content is built on demand by GetTipsObject.
        if (managementDifficultText.transform.parent.TryGetComponent(out TipsBlock managementDifficultTip))
        {
            managementDifficultTip.getTipsObject = GetTipsObject;
        }

        if (RenameWidget)
        {
            RenameWidget.OnApply  += ApplyEditName;
            RenameWidget.OnCancel += CancelApplyName;
        }

        // The subscription is on a module singleton that outlives this widget, so OnDestroy must
        // remove it.
        Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterMarkChanged += RefreshMarkState;

        lastCharacter.onClick.AddListener(ChangeLastCharacter);
        nextCharacter.onClick.AddListener(ChangeNextCharacter);
    }

    /// <summary>
    /// Steps backward through the list GetCharacterList returns and wraps from the first entry to
    /// the last. Nothing happens when there is no entity, no list or an empty list.
    /// </summary>
    private void ChangeLastCharacter()
    {
        List<CharacterEntity> li = characterEntity != null ? GetCharacterList() : null;
        if (li == null || li.Count == 0)
        {
            return;
        }
        // Example: with three entries and the current one at index 0, n becomes -1 and wraps to 2.
        // A character missing from the list gives IndexOf -1, then -2, which also wraps to the
        // last entry.
        int n = li.IndexOf(characterEntity);
        n--;
        if (n < 0)
        {
            n = li.Count - 1;
        }

        // Selection and camera focus run inside the scope, which is disposed even if either call
        // throws.
        using (new ObjectInspectorLockFocusScope())
        {
            CharacterEntity type = li[n];
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(type);
            type.Focus(0.1f);
        }
    }

    /// <summary>
    /// Picks the module list that matches the entity's job type. Parent, president, npc, masses and
    /// human all map to the teacher list, so stepping from them starts at IndexOf -1: next lands on
    /// the first teacher and last lands on the final teacher. Any other job type returns null, and
    /// both stepping methods then do nothing.
    /// </summary>
    private List<CharacterEntity> GetCharacterList()
    {
        List<CharacterEntity> cu = null;
        switch (characterEntity.Job.JobType)
        {
            case CharacterJobType.student:
                cu = Module<CharacterModule>.Instance.StudentSubModule.studentList;
                break;
            case CharacterJobType.teacher:
                cu = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                break;
            case CharacterJobType.otherStaff:
                cu = Module<CharacterModule>.Instance.OtherStaffSubModule.staffList;
                break;
            case CharacterJobType.parent:
                cu = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                break;
            case CharacterJobType.president:
                cu = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                break;
            case CharacterJobType.npc:
                cu = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                break;
            case CharacterJobType.cat:
                cu = Module<CharacterModule>.Instance.CatSubModule.catList;
                break;
            case CharacterJobType.masses:
                cu = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                break;
            case CharacterJobType.human:
                cu = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
                break;
        }

        return cu;
    }

    /// <summary>
    /// Steps forward and wraps from the last entry to the first. Example: with three entries at
    /// index 2, n becomes 3 and wraps to 0. A character missing from the list goes from -1 to 0.
    /// </summary>
    private void ChangeNextCharacter()
    {
        List<CharacterEntity> li = characterEntity != null ? GetCharacterList() : null;
        if (li == null || li.Count == 0)
        {
            return;
        }

        int n = li.IndexOf(characterEntity);

        n++;
        if (n >= li.Count)
        {
            n = 0;
        }

        using (new ObjectInspectorLockFocusScope())
        {
            CharacterEntity type = li[n];
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(type);
            type.Focus(0.1f);
        }
    }

    /// <summary>
    /// Builds the difficulty tooltip as a header line plus at most one colored line. The first
    /// color tag is used for a positive satisfaction modifier and the second for a negative one,
    /// each followed by the value formatted through TextUtil.AddOrMinus.
    /// </summary>
    private GameObject GetTipsObject()
    {
        using (var builderScop = StringUtility.NewStringBuilderScope())
        {
            builderScop.Sb.AppendLine(FrameworkNs.Framework.I18nMgr.GetText("管理难度"));
            // The property pattern skips a null modifier and a Value of 0, so in those cases the
            // tip shows only the header.
            if (data.SatisfactionManagementModifier is { Value: not 0 })
            {
                if (data.SatisfactionManagementModifier.Value > 0)
                {
                    builderScop.Sb.AppendLine("<color=#CD1616>" + FrameworkNs.Framework.I18nMgr.GetText("因满意度低下导致管理难度") + TextUtil.AddOrMinus(data.SatisfactionManagementModifier.Value) + "</color>");
                }
                else if (data.SatisfactionManagementModifier.Value < 0)
                {
                    builderScop.Sb.AppendLine("<color=#248C00>" + FrameworkNs.Framework.I18nMgr.GetText("因满意度高昂导致管理难度") + TextUtil.AddOrMinus(data.SatisfactionManagementModifier.Value) + "</color>");
                }
            }

            return TipsUtility.GetTextTips(builderScop.Sb.ToString());
        }
    }

    /// <summary>
    /// Staff jump to the organization of their main job slot and students to their club's
    /// organization. Other jobs, or a missing slot or club, do nothing.
    /// </summary>
    private void OnClickJumpToBelong()
    {
        if (characterEntity == null)
        {
            return;
        }

        switch (characterEntity.Job)
        {
            case Staff staff:
                if (staff.MainJobSlot == null)
                    return;

                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(staff.MainJobSlot.Organization);
                break;
            case Student student:
                if (null != student.ClubWidget)
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(student.ClubWidget.organization);
                break;
        }
    }

    /// <summary>
    /// Only students with a main job slot jump. The staff case does nothing, which matches SetData
    /// making jumpToClass non-interactable for staff.
    /// </summary>
    private void OnClickJumpToClass()
    {
        if (characterEntity == null)
        {
            return;
        }

        switch (characterEntity.Job)
        {
            case Staff staff:
                break;
            case Student { MainJobSlot: not null } student:
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(student.MainJobSlot.Organization);
                break;
        }
    }

    /// <summary>
    /// base.SetData must run first so that data is set before anything here or in Update reads it.
    /// </summary>
    public override void SetData(Character data)
    {
        base.SetData(data);
        characterEntity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
        // With no entity, the jump buttons and row visibility keep the state left by the previous
        // character. Staff and students turn the salary and difficulty rows back on because cats
        // turn them off on this reused widget.
        if(characterEntity != null)
        {
            switch (characterEntity.Job)
            {
                case Staff staff:
                    jumpToClass.interactable = false;
                    jumpToBelong.interactable = staff.MainJobSlot != null;
                    jumpToBelong.transform.parent.gameObject.SetActive(true);
                    salaryTitleTextTips.transform.parent.gameObject.SetActive(true);
                    managementDifficultBG.transform.parent.gameObject.SetActive(true);
                    break;
                case Student student:
                    jumpToClass.interactable = student.MainJobSlot != null;
                    jumpToBelong.interactable = student.ClubWidget != null;
                    jumpToBelong.transform.parent.gameObject.SetActive(true);
                    salaryTitleTextTips.transform.parent.gameObject.SetActive(true);
                    managementDifficultBG.transform.parent.gameObject.SetActive(true);
                    break;
                case Cat:
                    salaryTitleTextTips.transform.parent.gameObject.SetActive(false);
                    managementDifficultBG.transform.parent.gameObject.SetActive(false);
                    break;
            }
        }
        

        var canCharacterRename = !data.IsSpecial;

        switch (data.Job.JobType)
        {
            case CharacterJobType.student:
            case CharacterJobType.cat:
                canCharacterRename = !data.IsSpecial;
                break;
            case CharacterJobType.teacher:
                canCharacterRename = !data.IsSpecial && !data.isGreat && (characterEntity != Module<ProjectSchoolNs.AssistantModule>.Instance.Assistant);
                break;
            case CharacterJobType.npc:
                canCharacterRename = false;
                break;
            default:
                canCharacterRename = true;
                break;
        }

        canCharacterRename &= !data.IsLiveCharacter;

        ReName_btn.gameObject.SetActive(canCharacterRename);

        // The rank badge is hidden first and shown again only for staff, so it does not linger
        // after switching from a staff member to anyone else.
        levelBG.gameObject.SetActive(false);
        if (data.Job is Student)
        {
            salaryText.text = "+￥" + (data.Job as Student).fee.ToString() + "/" + FrameworkNs.Framework.I18nMgr.GetText("天(单数)", "天");
            salaryText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            salaryTitleText.text = FrameworkNs.Framework.I18nMgr.GetText("每日学费", "每日学费");
            salaryTitleTextTips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("每日学费", "每日学费");
        }
        else if (data.Job is Staff staff)
        {
            levelBG.gameObject.SetActive(true);
            levelText.text  = $"{staff.staffRace.Rank}";
            levelBG.color   = ColorPlatteUtil.GetTeacherLevelColor(staff.staffRace.Rank);
            salaryText.text = "-￥" + staff.Salary.ToString() + "/" + FrameworkNs.Framework.I18nMgr.GetText("天(单数)", "天");
            salaryText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            salaryTitleTextTips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("日薪", "日薪");
        }

        // The mark icons and tooltip must follow the newly looked-up entity.
        RefreshMarkState();

        // Ends any rename begun for the previously shown character and puts the title groups back
        // to the normal view.
        RenameWidget.CancelRename();
        CancelApplyName("");

        Focous_btn.interactable = characterEntity != null;
        if (characterEntity != null)
        {
            // Listeners are cleared before adding, so repeated SetData calls do not stack Focous
            // handlers.
            Focous_btn.onClick.RemoveAllListeners();
            Focous_btn.onClick.AddListener(Focous);
            Focous_btn.gameObject.SetActive(true);
        }
        else
        {
            Focous_btn.gameObject.SetActive(false);
        }

        // Dispatch mode is ended on every character change and again in OnDisable.
        Module<CharacterCommandModule>.Instance.EndDispatchMode();
        // Called directly so the panel is filled at once rather than on the next frame.
        Update();
    }

    private void OnDisable()
    {
        Module<CharacterCommandModule>.Instance.EndDispatchMode();
        RenameWidget.CancelRename();
        CancelApplyName("");
    }

    private void OnDestroy()
    {
        Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterMarkChanged -= RefreshMarkState;
    }

    /// <summary>
    /// Focuses only when the entity is visible. The button is active only after SetData found a
    /// non-null entity.
    /// </summary>
    private void Focous()
    {
        if (characterEntity.IsVisible)
        {
            characterEntity.Focus(0.1f);
        }
    }

    /// <summary>
    /// Clicks while an edit is open are ignored. The edit starts from the current display name.
    /// </summary>
    private void Rename()
    {
        if (RenameWidget.IsRename)
        {
            return;
        }

        renameTitleGroup.SetActive(true);
        RenameWidget.StartRename(data.CharacterName);
        RefreshRenameState();
    }

    private void RefreshRenameState()
    {
        if (RenameWidget.IsRename)
        {
            renameTitleGroup.SetActive(true);
            commonTitleGroup.SetActive(false);
        }
        else
        {
            renameTitleGroup.SetActive(false);
            commonTitleGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Masks filtered words with '*', clears the name key and stores the filtered text as the
    /// value. The title text picks up the new name on the next Update.
    /// </summary>
    private void ApplyEditName(string text)
    {
        string applyText = text;
        Singleton<ProjectSchoolNs.GreenGameManager>.Instance.TryReplaceDirtyWord(ref applyText, '*');
        data.Name.Key   = "";
        data.Name.Value = applyText;
        RefreshRenameState();
    }

    /// <summary>
    /// The text argument is ignored; only the title groups are reset.
    /// </summary>
    private void CancelApplyName(string text)
    {
        RefreshRenameState();
    }

    /// <summary>
    /// Toggles the mark. RefreshMarkState also runs through the mark-changed event subscribed in
    /// Awake.
    /// </summary>
    private void Mark()
    {
        if (!characterEntity.isMark)
        {
            characterEntity.MarkCharacter();
        }
        else
        {
            characterEntity.UnMarkCharacter();
        }

        RefreshMarkState();
    }

    /// <summary>
    /// With no entity, only the button is disabled and the icons keep their last state. A marked
    /// character can always be unmarked. An unmarked one can be marked only while CanMark holds,
    /// and the tooltip shows the limit text otherwise.
    /// </summary>
    private void RefreshMarkState()
    {
        if (characterEntity == null)
        {
            Mark_btn.interactable = false;
            return;
        }

        if (characterEntity.isMark)
        {
            MarkIcon.gameObject.SetActive(false);
            unMarkIcon.gameObject.SetActive(true);
            Mark_btn.interactable      =  true;
            MarkTitleTips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("取消关注该角色");
        }
        else
        {
            if (!Module<CharacterModule>.Instance.StarCharacterSubModule.CanMark)
            {
                MarkTitleTips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("你关注的人太多，已经达到上限了");
            }
            else
            {
                MarkTitleTips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("关注该角色");
            }

            Mark_btn.interactable = Module<CharacterModule>.Instance.StarCharacterSubModule.CanMark;
            MarkIcon.gameObject.SetActive(true);
            unMarkIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads only data, not characterEntity, so characters without a world entity still display.
    /// </summary>
    private void Update()
    {
        if (data == null)
        {
            return;
        }

        curCharacterNameTex.text = data.CharacterName;

        characterIcon.sprite = data.Icon;
        if (iconBg != null)
        {
            iconBg.sprite = data.Job.portraitBG;
        }

        if (typeIcon != null)
        {
            typeIcon.sprite = data.Job.GetJobIcon(SpriteTable.Size.small);
        }

        organizationBelongTex.text = data.Job.JobName;

        string belongStr;
        switch (data.Job)
        {
            case Student:
                // The null-conditional chain falls back to a localized key when there is no club
                // or organization, or it has no Organization.
                belongStr = data.Job.ClubOrganization?.Organization?.GetName() ?? FrameworkNs.Framework.I18nMgr.GetText("暂无社团");
                break;
            case Staff:
                belongStr = data.Job.MainOrganization?.Organization?.GetName() ?? FrameworkNs.Framework.I18nMgr.GetText("空闲");
                break;
            default:
                belongStr = FrameworkNs.Framework.I18nMgr.GetText("空闲人员");
                break;
        }

        natureTex.text = belongStr;
        // A student with a club is shown as good and one without as normal. Staff are the reverse:
        // normal with an organization, good without one.
        natureTex.color = (data.Job switch
        {
            Student => data.Job.ClubOrganization != null ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_normal,
            Staff => data.Job.MainOrganization != null ? ColorPlatteUtil.GlobalTable.KeyColor_normal : ColorPlatteUtil.GlobalTable.KeyColor_good,
            _ => ColorPlatteUtil.GlobalTable.KeyColor_normal
        });

        // Job types not listed get an empty title.
        orgTitle.text = data.Job.JobType switch
        {
            CharacterJobType.student => FrameworkNs.Framework.I18nMgr.GetText("班级"),
            CharacterJobType.teacher => FrameworkNs.Framework.I18nMgr.GetText("类型"),
            CharacterJobType.otherStaff => FrameworkNs.Framework.I18nMgr.GetText("类型"),
            CharacterJobType.president => FrameworkNs.Framework.I18nMgr.GetText("类型"),
            _ => ""
        };

        orgTitleTips.OverrideTipsData = 
        data.Job.JobType switch
        {
            CharacterJobType.student => FrameworkNs.Framework.I18nMgr.GetText("班级"),
            CharacterJobType.teacher => FrameworkNs.Framework.I18nMgr.GetText("类型"),
            CharacterJobType.otherStaff => FrameworkNs.Framework.I18nMgr.GetText("类型"),
            CharacterJobType.president => FrameworkNs.Framework.I18nMgr.GetText("类型"),
            _ => ""
        };

        natureTitle.text = data.Job switch
        {
            Student => FrameworkNs.Framework.I18nMgr.GetText("社团"),
            Staff => FrameworkNs.Framework.I18nMgr.GetText("职位"),
            _ => ""
        };


        natureTitleTips.OverrideTipsData = data.Job switch
        {
            Student => FrameworkNs.Framework.I18nMgr.GetText("社团"),
            Staff => FrameworkNs.Framework.I18nMgr.GetText("职位"),
            _ => ""
        };

        salaryText.text = data.Job switch
        {
            Student student => "+￥" + student.fee.ToString() + "/" + FrameworkNs.Framework.I18nMgr.GetText("天(单数)", "天"),
            Staff staff => "-￥" + staff.Salary.ToString() + "/" + FrameworkNs.Framework.I18nMgr.GetText("天(单数)", "天"),
            _ => ""
        };

        // Student or President is tested first, so a President gets the good color even if it also
        // matches Staff. Only Staff that are not President get the bad color.
        salaryText.color = data.Job switch
        {
            Student or President => ColorPlatteUtil.GlobalTable.KeyColor_good,
            Staff => ColorPlatteUtil.GlobalTable.KeyColor_bad,
            _ => ColorPlatteUtil.GlobalTable.KeyColor_good,
        };

        salaryTitleText.text = data.Job switch
        {
            Student => FrameworkNs.Framework.I18nMgr.GetText("每日学费", "每日学费"),
            Staff => FrameworkNs.Framework.I18nMgr.GetText("日薪", "日薪"),
            _ => ""
        };

        salaryTitleTextTips.OverrideTipsData = data.Job switch
        {
            Student => FrameworkNs.Framework.I18nMgr.GetText("每日学费", "每日学费"),
            Staff => FrameworkNs.Framework.I18nMgr.GetText("日薪", "日薪"),
            _ => ""
        };

        // Compares the modified value with the raw one. Example: raw 10 and value 12 gives the bad
        // color, value 8 gives the good color and value 10 gives normal.
        if (data.ManagementDifficulty.Value > data.ManagementDifficulty.RawValue)
        {
            managementDifficultText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
        else if(data.ManagementDifficulty.Value < data.ManagementDifficulty.RawValue)
        {
            managementDifficultText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
        }
        else
        {
            managementDifficultText.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
        }
        // Shown without decimals; a fractional value such as 12.6 displays as 13.
        managementDifficultText.text = data.ManagementDifficulty.Value.ToString("0");
        // Only staff show the management-ability row. Jobs other than staff and student leave both
        // the sprite and the row as the previous character set them.
        switch (data.Job)
        {
            case Staff staff:
                managementDifficultBG.sprite = SpriteTable.GetSprite("I_RoundRectangle_01");
                managementAbilityText.transform.parent.gameObject.SetActive(true);
                managementAbilityText.text = staff.GetAbilityValueText(StaffAbilityType.ManagingAbility);
                break;
            case Student:
                managementDifficultBG.sprite = SpriteTable.GetSprite("I_RoundRectangle_00");
                managementAbilityText.transform.parent.gameObject.SetActive(false);
                break;
        }
    }
}
