/*
 * Drives the command buttons for the selected character. SetData picks which buttons appear from
 * the character's job and wires their click handlers, and it hides the whole widget for anything
 * other than staff, students and cats. Cultivation availability comes from a scan of every
 * organization's cultivation plans. That scan runs on SetData and again whenever the cultivation
 * module raises its state-changed event, which is subscribed in OnEnable and removed in OnDisable.
 * Update copies the matched plan's progress into the slider every frame and toggles the stuck
 * button. Each firing action asks for confirmation, then removes the character instance and shows
 * a soft message box.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class TeacherCommandWidget : UIInfoWidget<Character>
{
    public Button DispatchButton;
    public Button FireTeacherButton;
    public Button TourButton;
    public Button CultivationButton;
    public CommonButton FireStudentButton;
    public Button FireCatButton;
    public Button StuckBtn;
    public Slider cultivationSlider;
    public GameObject stutentInfoObject;
    // 处分次数
    public TextMeshProUGUI StudentPunishCount;
    // 奖励次数
    public TextMeshProUGUI StudentCommendCount;

    /// <summary>
    /// The plan found for this character during the cultivation scan, which Update reads for slider
    /// progress. It is set only when a match is found and is cleared in OnDisable.
    /// </summary>
    private CultivationPlan currentPlan;
    private ProjectSchoolNs.UINs.CommonMessageBox fireSoftBox;

    /// <summary>
    /// The stuck button is optional, so it may be unassigned. Its listener is added once here
    /// rather than in SetData, so repeated SetData calls cannot stack handlers on it.
    /// </summary>
    private void Awake()
    {
        if (StuckBtn)
        {
            StuckBtn.onClick.AddListener(OnClickStuck);
        }
    }

    /// <summary>
    /// This does nothing unless the character reports being stuck. The null-conditional chain skips
    /// a character that has no job or no entity.
    /// </summary>
    private void OnClickStuck()
    {
        if (data.IsStuck)
        {
            data.Job?.CharacterEntity?.ReturnToAttendance();
        }
    }

    /// <summary>
    /// Paired with the removal in OnDisable, so a disabled widget stops reacting to cultivation
    /// changes.
    /// </summary>
    private void OnEnable()
    {
        Module<CultivationModule>.Instance.OnCultivationStateChanged += OnCultivationStateChanged;
    }

    public override void SetData(Character data)
    {
        this.data = data;
        
        // 如果不是 黑猫/小学生/职员/教师则实体不能进修/开除操作
        if (!(data.Job is Staff) && !(data.Job is Student) && !(data.Job is Cat))
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }
        
        switch (data.Job)
        {
            // For staff, the dispatch button is hidden in focus mode and the fire button is hidden
            // when disallowFire is true. Each listener list is cleared before the handler is added
            // again, so calling SetData repeatedly keeps one handler per button.
            case Staff _:
                // 调派
                if (Singleton<FocusManager>.Instance.IsFocusMode)
                {
                    DispatchButton.gameObject.SetActive(false);
                }
                else
                {
                    DispatchButton.gameObject.SetActive(true);
                }
                DispatchButton.onClick.RemoveAllListeners();
                DispatchButton.onClick.AddListener(StartDispatchMode);
                // 开除教师
                if (data.disallowFire == true)
                {
                    FireTeacherButton.gameObject.SetActive(false);
                }
                else
                {
                    FireTeacherButton.gameObject.SetActive(true);
                }
                FireTeacherButton.onClick.RemoveAllListeners();
                FireTeacherButton.onClick.AddListener(FireStaff);
                // 进修
                CultivationButton.gameObject.SetActive(true);
                CultivationButton.onClick.RemoveAllListeners();
                CultivationButton.onClick.AddListener(Cultivate);
                // 处分小学生
                FireStudentButton.gameObject.SetActive(false);
                break;
            // The student button is interactable when punishCount is at least 3, or when the
            // character id is a key in the live-user dictionary; the |= keeps a true result from
            // the first test. For example, 2 punishments and no dictionary entry leaves it
            // disabled, while 3 punishments enables it.
            case Student student:
                FireStudentButton.gameObject.SetActive(true);
                FireTeacherButton.gameObject.SetActive(false);
                DispatchButton.gameObject.SetActive(false);
                CultivationButton.gameObject.SetActive(false);
                FireStudentButton.interactable = student.punishCount >= 3;                
                FireStudentButton.interactable |= Module<ProjectSchoolNs.LiveNs.LiveGamePlayModule>.Instance.CharacterIdLiveUserDict.ContainsKey(data.Id);
                FireStudentButton.OverrideTips = Framework.I18nMgr.GetText("劝退学生按钮描述", $"劝退学生\n达到3次处分可以劝退该学生。");
                FireStudentButton.button.onClick.RemoveAllListeners();
                FireStudentButton.button.onClick.AddListener(FireStudent);
                StudentPunishCount.text = $"{student.punishCount}";
                // 处分场次颜色统一
                if (student.punishCount <= 0)
                {
                    StudentPunishCount.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                }
                else if(student.punishCount >= 3)
                {
                    StudentPunishCount.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
                else
                {
                    StudentPunishCount.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                }
                StudentCommendCount.text = $"{student.praiseCount}";
                // 颜色统一
                if (student.praiseCount >= 9)
                {
                    StudentCommendCount.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
                }
                else if(student.praiseCount < 9 && student.praiseCount >= 6)
                {
                    StudentCommendCount.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                }
                else if(student.praiseCount < 6 && student.praiseCount >= 3)
                {
                    StudentCommendCount.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal; 
                }
                else
                {
                    StudentCommendCount.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood; 
                }
                break;
            case Cat _:
                // 给 cat 关了，隐藏会整体影响
                foreach (var b in GetComponentsInChildren<Button>())
                {
                    b.gameObject.SetActive(false);
                }
                FireCatButton.onClick.RemoveListener(FireCat);
                FireCatButton.onClick.AddListener(FireCat);
                break;
        }
        // These lines run for every job that was not hidden above, so they override the case
        // blocks for the student info, the cat button and the tour button. The tour button shows
        // only for a President job, and clicking it sets the game state to the third-person mode
        // module.
        stutentInfoObject.gameObject.SetActive(data.Job is Student);
        FireCatButton.gameObject.SetActive(data.Job is Cat);
        TourButton.gameObject.SetActive(data.Job is President);
        TourButton.onClick.RemoveAllListeners();
        TourButton.onClick.AddListener(() =>
        {
            Module<GameStateModule>.Instance.gameState.currentState = Module<ThirdPersonMode>.Instance;
        });

        // The tooltip and interactable state are refreshed now instead of waiting for the next
        // cultivation event.
        OnCultivationStateChanged(null);
    }

    private void OnDisable()
    {
        Module<CultivationModule>.Instance.OnCultivationStateChanged -= OnCultivationStateChanged;
        currentPlan = null;
    }

    /// <summary>
    /// The argument is ignored; the state is rebuilt by scanning every Organization that has a
    /// CultivationWidget. An idle or finished plan counts as a free slot. A plan whose staff entity
    /// equals this character's entity marks the character as cultivating, stores that plan and ends
    /// both loops.
    /// </summary>
    private void OnCultivationStateChanged(CultivationPlan arg2)
    {
        var hasFreeSlot = false;
        var isAlreadyCultivating = false;
        foreach (var organizationBase in Module<OrganizationModule>.Instance.OrganizationDict.Values)
        {
            if (organizationBase is Organization organization)
            {
                if (organization.TryGetModule<CultivationWidget>(out var widget) == false)
                {
                    continue;
                }
                foreach (var cultivationPlan in widget.CultivationPlans)
                {
                    var state = cultivationPlan.State;
                    if (state == CultivationPlanState.idle || state ==  CultivationPlanState.finish)
                    {
                        hasFreeSlot = true;
                        continue;
                    }
                    
                    if (cultivationPlan.Staff?.CharacterEntity == Module<CharacterModule>.Instance.GetCharacterEntity(data.Id))
                    {
                        isAlreadyCultivating = true;
                        currentPlan = cultivationPlan;
                        break;
                    }
                }

                if (isAlreadyCultivating)
                {
                    break;
                }
            }
        }

        // The tooltip checks run in priority order: already cultivating, then no free slot, then
        // the default prompt.
        if (isAlreadyCultivating)
        {
            CultivationButton.GetComponent<TipsBlock>().OverrideTipsData =
                Framework.I18nMgr.GetText("教师进修中", "教师进修中");
        }
        else if (hasFreeSlot == false)
        {
            CultivationButton.GetComponent<TipsBlock>().OverrideTipsData = Framework.I18nMgr.GetText("无法进修", "无法进修\n没有空闲的进修槽位。");
        }
        else
        {
            CultivationButton.GetComponent<TipsBlock>().OverrideTipsData = Framework.I18nMgr.GetText("进修教师", $"进修教师。");
        }
        // The button is usable only when a free slot exists and this character is not already
        // cultivating. The slider is visible only while the character is cultivating.
        CultivationButton.interactable = hasFreeSlot && isAlreadyCultivating == false;
        cultivationSlider.gameObject.SetActive(isAlreadyCultivating);
    }

    /// <summary>
    /// Slider progress is copied from currentPlan every frame while a plan is set.
    /// </summary>
    void Update()
    {
        if (currentPlan != null)
        {
            cultivationSlider.value = currentPlan.progress;
        }
        
        if (StuckBtn != null)
        {
            // For students, the stuck button and the fire-student button are mutually exclusive,
            // so a stuck student shows only the stuck button. For other jobs only the stuck button
            // is toggled. The property patterns evaluate to false when data is null.
            if (data is { Job: Student })
            {
                StuckBtn.gameObject.SetActive(data is { IsStuck: true });
                if (StuckBtn.gameObject.activeSelf)
                {
                    FireStudentButton.gameObject.SetActive(false);
                }
                else
                {
                    FireStudentButton.gameObject.SetActive(true);
                }
            }
            else
            {
                StuckBtn.gameObject.SetActive(data is { IsStuck: true });
            }
        }
    }

    /// <summary>
    /// This opens the start panel for the first idle or finished plan found across all
    /// organizations and then returns, so at most one panel opens. If no plan is free, nothing
    /// happens. The preselected ability is an OtherStaff's main ability, and ManagingAbility for
    /// any other job.
    /// </summary>
    void Cultivate()
    {
        foreach (var organizationBase in Module<OrganizationModule>.Instance.OrganizationDict.Values)
        {
            if (organizationBase is Organization organization)
            {
                if (organization.TryGetModule<CultivationWidget>(out var widget) == false)
                {
                    continue;
                }
                foreach (var cultivationPlan in widget.CultivationPlans)
                {
                    if (cultivationPlan.State == CultivationPlanState.idle || cultivationPlan.State ==  CultivationPlanState.finish)
                    {
                        // 默认选择职员专长
                        var selectType = data.Job is OtherStaff otherStaff ? otherStaff.mainAbilityType : StaffAbilityType.ManagingAbility;
                        UI_CultivationPlanBlock.ShowStartPanel(cultivationPlan, data.Job as Staff, selectType);
                        OnCultivationStateChanged(null);
                        return;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Dispatch mode starts with this character's entity, looked up by id.
    /// </summary>
    void StartDispatchMode()
    {
        Module<CharacterCommandModule>.Instance.StartDispatchMode(Module<CharacterModule>.Instance.GetCharacterEntity(data.Id));
    }

    /// <summary>
    /// The prompt wording depends on whether the job is Teacher or another staff type. Confirming
    /// continues to TryFireTeacher.
    /// </summary>
    void FireStaff()
    {
        CommonMessageBox.NewBox(Framework.I18nMgr.GetText("确认"), data.Job is Teacher ? Framework.I18nMgr.GetText("key询问是否确定解聘教师", "确定要解聘该教师吗？"):Framework.I18nMgr.GetText("key询问是否确定解聘职员", "确定要解聘该职员吗？"), "I_icon_dispatch_00", new List<CommonButton.CommonButtonConfig>()
        {
            CommonButton.NewConfirmConfigNegative(TryFireTeacher),
            CommonButton.NewCancelConfig()
        });
    }

    /// <summary>
    /// If the entity can no longer be found, this returns without acting. A character in
    /// cultivation gets a second confirmation before FinalFireTeacher; otherwise firing proceeds at
    /// once.
    /// </summary>
    void TryFireTeacher()
    {
        var characterEntity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
        if (characterEntity == null)
        {
            return;
        }
        if (Module<CultivationModule>.Instance.IsCultivating(characterEntity))
        {
            CommonMessageBox.NewBox(Framework.I18nMgr.GetText("确认"), data.Job is Teacher ? Framework.I18nMgr.GetText("该教师正在进修，是否确定解雇？", "该教师正在进修，是否确定解雇？"):Framework.I18nMgr.GetText("该职员正在进修，是否确定解雇？", "该职员正在进修，是否确定解雇？"), "I_icon_dispatch_00", new List<CommonButton.CommonButtonConfig>()
            {
                CommonButton.NewConfirmConfigNegative(FinalFireTeacher),
                CommonButton.NewCancelConfig()
            });
        }
        else
        {
            FinalFireTeacher();
        }
    }
    
    /// <summary>
    /// The map selection is cleared first. The leave notification with reason Fire is sent while
    /// the entity still exists, and only then is the instance removed. The message box afterwards
    /// reads job and icon from the widget's own data, not from the removed entity.
    /// </summary>
    void FinalFireTeacher()
    {
        {
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
            var tEntity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
            // 职员 / 教师遣散
            Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterLeave(tEntity ,StarCharacterSubModule.LeaveReason.Fire);
            Module<CharacterModule>.Instance.RemoveCharacterInstance(tEntity);

            var tipsText = data.Job is Teacher ? Framework.I18nMgr.GetText("教师解聘", "教师解聘"): Framework.I18nMgr.GetText("职员解聘", "职员解聘");
            fireSoftBox = CommonMessageBox.NewSoftMessageBoxV2(tipsText, Framework.I18nMgr.GetText("解聘教师描述", "为什么？我不理解。"), data.Icon);
        }
    }

    /// <summary>
    /// This uses the same confirm, deselect, leave-notify and remove sequence as staff firing,
    /// without the cultivation check.
    /// </summary>
    void FireStudent()
    {
        CommonMessageBox.NewBox(Framework.I18nMgr.GetText("确认"), Framework.I18nMgr.GetText("key询问是否确定开除学生", "确定要劝退学生吗？"), "I_icon_dispatch_00", new List<CommonButton.CommonButtonConfig>()
        {
            CommonButton.NewConfirmConfigNegative(() =>
            {
                { 
                    Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
                    var tEntity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);
                    // 开除学生
                    Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterLeave(tEntity ,StarCharacterSubModule.LeaveReason.Fire);
                    Module<CharacterModule>.Instance.RemoveCharacterInstance(tEntity);

                    
                    fireSoftBox = CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("学生开除", "学生开除"), Framework.I18nMgr.GetText("开除学生描述", "呜呜呜……"), data.Icon);
                }
            }),
            CommonButton.NewCancelConfig()
        });
    }

    /// <summary>
    /// Unlike staff and students, a cat is removed without an OnCharacterLeave notification.
    /// </summary>
    void FireCat()
    {
        CommonMessageBox.NewBox(Framework.I18nMgr.GetText("确认"), Framework.I18nMgr.GetText("key删除猫", "确定要给这个小动物找个新家吗？"), "I_icon_dispatch_00", new List<CommonButton.CommonButtonConfig>()
        {
            CommonButton.NewConfirmConfigNegative(() =>
            {
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
                    // 删除猫猫
                    Module<CharacterModule>.Instance.RemoveCharacterInstance(Module<CharacterModule>.Instance.GetCharacterEntity(data.Id));

                    fireSoftBox = CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("送小动物去新家", "送小动物去新家"), Framework.I18nMgr.GetText("送小动物表述", "喵！（拜拜校长）"), data.Icon);
                }
            }),
            CommonButton.NewCancelConfig()
        });
    }
}
