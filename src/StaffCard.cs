/*
 * Character cards for staff, built on CharacterCardV2. The abstract StaffCard adds a certificate
 * check that keeps the card unselectable once it fails, plus a job-status label and a portrait
 * background. StaffCertificateCard lists a staff member's unlocked certificates against a required
 * set and shows the teacher category icon. StaffStateCard shows satisfaction, work stress and
 * discipline, and drives a salary editor through a per-character StaffModifySalaryState; it
 * redraws on satisfaction changes and on a five-minute game timer. Each subclass moves its event
 * subscriptions from the old character to the new one whenever SetData runs.
 */
using System.Linq;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class StaffCard : CharacterCardV2
{
    [SerializeField] private TextMeshProUGUI certificateStatus;
    public Image sexBG;
    /// <summary>
    /// When set, the job label reads the slot at jobNumber instead of the default organization.
    /// </summary>
    [SerializeField] private bool useCustomJobNumber;
    [SerializeField] private JobNumber jobNumber;

    [SerializeField] private TextMeshProUGUI jobStatus;

    protected long[] certificates { get; private set; }
    /// <summary>
    /// Starts true and is cleared only by a failed certificate check; OnSelectableChanged reads it.
    /// </summary>
    private bool meetCertificate = true;

    public virtual void SetCertificates(long[] certificates)
    {
        // A null or empty list, or no bound character, means no requirement. The status is hidden
        // and selection is unrestricted, while the certificates property keeps its earlier value.
        if (certificates == null || certificates.Length == 0 || curCharacter == null)
        {
            HideCertificateState();
            return;
        }
        this.certificates = certificates;
        var staffJob = curCharacter.Job as Staff;
        if (certificateStatus)
            certificateStatus.gameObject.SetActive(true);
        // One missing certificate is enough to fail. For example, if A and B are required and only
        // A is held, the card is marked unmet.
        if (certificates.Any(c => !staffJob.HasCertificateFunction(c)))
        {
            SetCertificateState(false);
            return;
        }

        SetCertificateState(true);
    }

    void SetCertificateState(bool meet)
    {
        meetCertificate = meet;
        if (meet)
        {
            if (certificateStatus)
            {
                certificateStatus.text = Framework.I18nMgr.GetText("满足");
                certificateStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
        }
        else
        {
            // A failed check also disables selection. The met branch does not call
            // SetSelectable(true).
            SetSelectable(false);
            if (certificateStatus)
            {
                certificateStatus.text = Framework.I18nMgr.GetText("未满足");
                certificateStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
    }

    private void HideCertificateState()
    {
        meetCertificate = true;
        if (certificateStatus)
            certificateStatus.gameObject.SetActive(false);
    }

    public override void OnSelectableChanged()
    {
        base.OnSelectableChanged();
        // Runs after the base logic, so an unmet requirement wins over whatever the base set.
        if (!meetCertificate)
            Selectable = false;
    }

    public override void SetData(CharacterEntity character)
    {
        base.SetData(character);
        RefreshJobStatus();
        RefreshPortraiBG();
    }

    protected void RefreshJobStatus()
    {
        if (jobStatus && curCharacter != null)
        {
            JobSlot searchOrg;
            // With useCustomJobNumber, the slot comes from jobNumber. Otherwise staff use their
            // main organization and anyone else uses their club organization.
            if (useCustomJobNumber)
            {
                curCharacter.Job.TryGetJobSlot(jobNumber, out searchOrg);
            }
            else
            {
                searchOrg = curCharacter.Job is Staff ? curCharacter.Job.MainOrganization : curCharacter.Job.ClubOrganization;
            }

            if (searchOrg != null)
            {
                jobStatus.text = searchOrg.GetJobSlotName();
                jobStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
            }
            else
            {
                // When no slot is found, the label reads as idle and is shown in the good color.
                jobStatus.text = Framework.I18nMgr.GetText("空闲中");
                jobStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
        }
    }

    protected void RefreshPortraiBG()
    {
        if (sexBG)
        {
            // With no bound character, the sprite is cleared to null.
            sexBG.sprite = curCharacter?.Job.portraitBG;
        }
    }
}

/// <summary>
/// 老师入职的证书卡片
/// </summary>
public class StaffCertificateCard : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public Image CatgoryIcon;
    public RectTransform certificateRoot;

    /// <summary>
    /// Replaces the base SetData without calling it, so the job status is not refreshed here. The
    /// property-changed subscription moves from the old character to the new one.
    /// </summary>
    public override void SetData(CharacterEntity character)
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }

        curCharacter = character;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        icon.sprite = character.CharacterInfo.Icon;

        curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;

        RefreshData();
        RefreshPortraiBG();
    }

    public override void SetCertificates(long[] certificates)
    {
        // The base call sets the met or unmet status and selectability before the certificate list
        // is rebuilt.
        base.SetCertificates(certificates);
        if (curCharacter == null)  return;

        // Old blocks are destroyed first, so repeated calls do not stack children.
        Helpers.DestroyAllChild(certificateRoot);
        var staff = curCharacter.Job as ProjectSchoolNs.CharacterNs.Staff;
        if (staff.Certificates != null)
        {
            // Only certificates that have known data and are in the Unlock state get a block, and
            // each block receives the required ids to compare against. This still runs when the
            // base hid the status for an empty list.
            foreach (var (id, certificateUnlockState) in staff.Certificates)
            {
                if (Module<CultivationModule>.Instance.TryGetCertificateData(id, out var c))
                {
                    if (certificateUnlockState.State != CertificateState.Unlock)
                        continue;

                    var techBlock = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechnologyCertificateBlock>("TechnologyCertificateBlock2_Tiny", UILayer.MiddleUI, certificateRoot);

                    techBlock.SetData(c, certificates);
                }
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Re-subscribes after a disable, so the card resumes following the bound character.
        if (curCharacter != null)
            curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (curCharacter != null)
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
    }

    private void RefreshData()
    {
        if (curCharacter == null)
            return;


        var staff = curCharacter.CharacterInfo.Job as Staff;
        if (staff != null && CatgoryIcon)
        {
            // Only teachers have a category icon; for other staff the previous sprite stays in
            // place.
            if (staff is Teacher teacher)
            {
                CatgoryIcon.sprite = SpriteTable.GetCatgoryIcon(teacher.CategoryType, SpriteTable.Size.small);
            }
        }
    }
}

/// <summary>
/// 老师工作状态卡片，用于教师卡片
/// </summary>
public class StaffStateCard : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI ManagementDifficult;

    public Image SatisfactionIcon;
    public SampleSlider satisfactionSlider;
    public Image disciplineIcon;
    public SampleSlider disciplineSlider;
    public Image pressureIcon;
    public SampleSlider PressureSlider;

    public TipsBlock PressureLevelTips;

    public TipsBlock satisfactionTex;

    public Image jobIcon;

    public PointHandler SalarypointHandler;
    public Button applyButton;
    public TextMeshProUGUI unenableToChangeTMP;

    /// <summary>
    /// Null for students, so RefreshSalary and OnSalaryStateChanged do nothing for them.
    /// </summary>
    private Staff curStaff;
    private StaffModifySalaryState teacherModifySalaryState;

    protected override void Awake()
    {
        base.Awake();

        if (applyButton)
        {
            applyButton.onClick.AddListener(OnClickApply);
        }
    }

    private void OnClickApply()
    {
        // Commits the pending level. RefreshSalary then re-reads LastSetSalaryDate to decide
        // whether the editor stays editable.
        this.teacherModifySalaryState.Apply(true);
        RefreshSalary();
    }

    public override void SetData(CharacterEntity character)
    {
        // A null character is ignored, and the card keeps its previous bindings.
        if (character == null) return;
        if (this.teacherModifySalaryState != null)
        {
            this.teacherModifySalaryState.OnStateChanged -= OnSalaryStateChanged;
        }
        // The salary state is fetched per character. Its change event is removed from the previous
        // state first, so only the current state calls back.
        this.teacherModifySalaryState = Module<CharacterModule>.Instance.StaffSubModule.GetTeacherModifySalary(character);
        this.teacherModifySalaryState.OnStateChanged += OnSalaryStateChanged;

        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnSatisfactionChanged -= RefreshData;
            // Both refresh hooks are detached from the old character before rebinding; OnDestroy
            // does the same on teardown.
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
        }

        curCharacter = character;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        if (ManagementDifficult)
            ManagementDifficult.text = curCharacter.CharacterInfo.ManagementDifficulty.Value.ToString();

        curCharacter.CharacterInfo.OnSatisfactionChanged += RefreshData;
        Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshData);
        if (applyButton)
        {
            // Apply is visible only while the salary state reports IsModify.
            applyButton.gameObject.SetActive(teacherModifySalaryState.IsModify);
        }

        if (icon)
        {
            icon.sprite = character.CharacterInfo.Icon;
        }

        RefreshData();
        RefreshPortraiBG();
        // Students get a grade icon and no salary. Staff get a category icon if they are teachers,
        // and the president's salary editor is hidden.
        switch (curCharacter.Job)
        {
            case Student student:
                {
                    curStaff = null;
                    if (jobIcon)
                    {
                        jobIcon.sprite = SpriteTable.GetStudentGradeSmallSprite(student.Level);
                    }

                    break;
                }
            case Staff staff:
            {
                curStaff = staff;
                if (jobIcon)
                {
                    if (staff is Teacher teacher)
                    {
                        jobIcon.sprite = SpriteTable.GetCatgoryIcon(teacher.CategoryType, SpriteTable.Size.small);
                    }
                }

                if (SalarypointHandler)
                {
                    SalarypointHandler.gameObject.SetActive(!(staff is President));
                }
                    
                break;
            }
        }

        RefreshSalary();
    }

    private void OnSalaryStateChanged()
    {
        if (this.curStaff == null || teacherModifySalaryState == null) return;
        if (!Singleton<FocusManager>.Instance.IsFocusMode)
        {
            // Outside focus mode, a salary change also selects the staff member on the map.
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curStaff.CharacterEntity);
        }

        if (applyButton)
        {
            applyButton.gameObject.SetActive(teacherModifySalaryState.IsModify);
        }

        RefreshSalary();
    }

    private void RefreshSalary()
    {
        if (this.curStaff == null || this.curStaff is President) return;
        if (this.SalarypointHandler == null) return;

        // s is true only if the last salary change was not on the current game day (TotalDay).
        bool s = curStaff.LastSetSalaryDate != Module<TimeModule>.Instance.TotalDay;

        unenableToChangeTMP.gameObject.SetActive(!s);

        if (s)
        {
            // Editable mode starts at the pending level, bounded to -5..2 by GetMinPoint and
            // GetMaxPoint, and snaps to whole steps.
            this.SalarypointHandler.SetData(teacherModifySalaryState.Level, GetMaxPoint, GetMinPoint, OnValueChanged);
            this.SalarypointHandler.valueSnap = 1;
        }
        else
        {
            // In locked mode, min and max both return the current SalaryChangeLevel and no
            // callback is passed, so the handler cannot move. The not-changeable note is shown
            // instead.
            SalarypointHandler.SetData(curStaff.SalaryChangeLevel, () => curStaff.SalaryChangeLevel, () => curStaff.SalaryChangeLevel, null);
            this.SalarypointHandler.valueSnap = 0;
        }

        this.SalarypointHandler.ColorGetter = GetSalaryColor;
        this.SalarypointHandler.format = GetSalaryFormat;
        this.SalarypointHandler.Refresh();
    }

    private string GetSalaryFormat(int arg)
    {
        // The label shows the salary the given level would pay, prefixed with the yuan sign.
        return "￥" + curStaff.GetSalary(arg).ToString();
    }
    private Color GetSalaryColor(int count)
    {
        // Example: level 2 is shown in the good color, -3 in the bad color, and 0 in the normal
        // color.
        if (count > 0) return ColorPlatteUtil.GlobalTable.KeyColor_good;
        else if (count < 0) return ColorPlatteUtil.GlobalTable.KeyColor_bad;
        else
        {
            return ColorPlatteUtil.GlobalTable.KeyColor_normal;
        }
    }
    private int GetMinPoint()
    {
        return -5;
    }

    private int GetMaxPoint()
    {
        return 2;
    }

    private void OnValueChanged()
    {
        if (!applyButton) return;
        // Without applyButton the method returns early, so the level is neither stored nor
        // previewed. Otherwise it stores the point, previews the salary on the staff, redraws the
        // bars and, outside focus mode, selects the staff member on the map.
        teacherModifySalaryState.Level = SalarypointHandler.CurPoint;
        applyButton.gameObject.SetActive(teacherModifySalaryState.IsModify);
        curStaff.PreviewSetSalaryLevel(this.SalarypointHandler.CurPoint);
        RefreshData();
        if (!Singleton<FocusManager>.Instance.IsFocusMode)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curStaff.CharacterEntity);
        }
    }

    private void OnDestroy()
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnSatisfactionChanged -= RefreshData;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
        }
    }

    private void RefreshData()
    {
        if (SatisfactionIcon)
        {
            SatisfactionIcon.sprite = SpriteTable.GetSatisfactionIcon(curCharacter.CharacterInfo.Satisfaction);
        }

        if (satisfactionTex)
        {
            satisfactionTex.OverrideTipsData = TextTable.GetSatisfactionText(curCharacter.CharacterInfo.Satisfaction);
        }

        // Stress and discipline are read as custom properties of the character. Each widget is
        // optional and skipped when unassigned, but PressureLevelTips must be assigned whenever
        // PressureSlider is.
        var pressure = curCharacter.GetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress);
        if (PressureSlider)
        {
            PressureSlider.value = pressure.Value;
            // Each stress stage maps to one localized label; a stage outside these six leaves the
            // tip unchanged.
            switch (pressure.WorkStressStageEnum)
            {
                case WorkStressStageEnum.VeryGood:
                    PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("游刃有余");
                    break;
                case WorkStressStageEnum.Good:
                    PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("轻松");
                    break;
                case WorkStressStageEnum.Normal:
                    PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("一般");
                    break;
                case WorkStressStageEnum.Bad:
                    PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("中度压力");
                    break;
                case WorkStressStageEnum.VeryBad:
                    PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("重度压力");
                    break;
                case WorkStressStageEnum.Crash:
                    PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("崩溃");
                    break;
            }
        }

        if (pressureIcon)
        {
            pressureIcon.sprite = SpriteTable.GetPressureIcon(pressure.WorkStressStageEnum);
        }

        var discipline = this.curCharacter.GetCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty);
        if (disciplineIcon)
        {
            disciplineIcon.sprite = SpriteTable.GetDisplineIcon(discipline.DisciplineStage);
        }

        if (disciplineSlider)
        {
            disciplineSlider.value = discipline.Value;
            disciplineSlider.fillColor = ColorPlatteUtil.GetDisciplineColor(discipline.DisciplineStage);
        }

        if (satisfactionSlider)
        {
            // The satisfaction bar uses the normalized value, while the icon and tip use the raw
            // value.
            satisfactionSlider.value = curCharacter.CharacterInfo.normalizedSatisfaction;
        }
    }
}
