/*
 * Shows one character's work stress as a slider, a rounded percentage, a stage icon, a tooltip and
 * up/down trend markers. When the bound `Character` changes, the old character's
 * `OnSatisfactionChanged` handler is removed, and a `Student` or `Staff` character gets
 * `RefreshUI` attached instead. `RefreshUI` decides whether the widget is shown, looks up the
 * matching `CharacterEntity` through `CharacterModule` and calls `RefreshStress`. `RefreshStress`
 * reads the `WorkStress` property from that entity rather than from the `Character`. `Update`
 * calls it again every fifth frame, so the display also follows stress changes that raise no
 * event.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 老师工作压力小部件
    /// </summary>
    public class TeacherStressWidget : DataUIBase<Character>
    {
        public SampleSlider StressSlider;
        public TMPro.TextMeshProUGUI SliderValue;
        public Image StressIcon;
        public TipsBlock stressTips;
        /// <summary>
        /// Stays stopped and rewound for every stage except `Crash`, which enables it.
        /// </summary>
        public UnityExtensions.Tween.TweenPlayer tween;
        /// <summary>
        /// `setUp` and `setDown` are the rising and falling markers that `RefreshStress` switches
        /// from `workStress.valueUp`.
        /// </summary>
        public GameObject setUp;
        public GameObject setDown;

        /// <summary>
        /// Set only by `RefreshUI` after the job and property checks pass. Until then
        /// `RefreshStress` returns at once, and if a later check fails this keeps its previous
        /// value while the widget is hidden.
        /// </summary>
        private CharacterEntity curCharacterEntity;

        protected override void AfterChangeData(Character newData)
        {
            base.AfterChangeData(newData);
            // The handler is attached only for `Student` and `Staff` jobs. Removing it before
            // adding it keeps a single subscription when the same character is assigned again.
            if (newData != null && (newData.Job is Student || newData.Job is Staff))
            {
                newData.OnSatisfactionChanged -= RefreshUI;
                newData.OnSatisfactionChanged += RefreshUI;
            }
        }

        protected override void BeforeChangeData(Character oldData)
        {
            base.BeforeChangeData(oldData);
            // Detaches without the job check used when attaching, so the previous character's
            // handler is removed whatever its job is.
            if (oldData != null)
            {
                oldData.OnSatisfactionChanged -= RefreshUI;
            }
        }

        protected override void RefreshUI(Character data)
        {
            if (data == null) { return; }

            // Only the existence of the `WorkStress` property matters here; the value read out is
            // not used, because `RefreshStress` reads its own copy from the entity.
            if ((data.Job is Student || data.Job is Staff) &&
                data.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress, out WorkStress workStress))
            {
                gameObject.SetActive(true);
            }
            else
            {
                // Deactivating the object also stops `Update`, so the periodic refresh ends until
                // a qualifying character is shown again.
                gameObject.SetActive(false);
                return;
            }

            // The entity is looked up by the character's `Id`. If none is found, `RefreshStress`
            // returns early and the widget stays active with its previous values.
            curCharacterEntity = Module<CharacterModule>.Instance.GetCharacterEntity(data.Id);

            RefreshStress();
        }

        private void RefreshStress()
        {
            // Unity's overloaded boolean check makes a destroyed component test false, so the
            // method leaves before touching its fields.
            if (!this) { return; }
            if (curCharacterEntity == null) { return; }
            if (!curCharacterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress,
                out WorkStress workStress))
            { return; }

            StressSlider.value = workStress.Value;
            // The stress value is scaled to a percentage and rounded up. For example, 0.423
            // becomes 42.3 and then 43, which is shown as "43%".
            SliderValue.text = Mathf.CeilToInt(workStress.Value * 100).ToString("0") + "%";
            //设置压力贴士和压力图标
            if (curCharacterEntity.CharacterInfo.Job is Student)
            {
                // The job is checked on the entity's `CharacterInfo`, not on the `Character`
                // passed to `RefreshUI`. Anything that is not a `Student` takes the second branch,
                // whose texts match the first but describe the staff rest-service need and work
                // energy use.
                switch (workStress.WorkStressStageEnum)
                {
                    case WorkStressStageEnum.VeryGood:
                        // Each tooltip has the same parts: a localized label, the stage name
                        // wrapped in a colour tag, a newline, and the stage description. Every
                        // `GetText` call passes a key and a default text.
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#148278>" + Framework.I18nMgr.GetText("游刃有余", "游刃有余") + "</color>" + "\n"
                            + Framework.I18nMgr.GetText("学生工作压力描述：游刃有余", "在岗位上感觉游刃有余，<color=#248C00>不需要“娱乐”需求</color>。");
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                        // Stopping the tween and resetting `normalizedTime` returns the icon
                        // animation to its first frame. Without the reset, a tween stopped mid-way
                        // after `Crash` would stay frozen on that frame.
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Good:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#148278>" + Framework.I18nMgr.GetText("轻松", "轻松") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("学生压力描述：轻松", "在岗位上感觉轻轻松松，“娱乐”需求变化速率<color=#248C00>-{0}%</color>。",
                                                new object[] { (1 - workStress.workStressStageFator) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Normal:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#248C00>" + Framework.I18nMgr.GetText("一般", "一般") + "</color>" + "\n"
                            + Framework.I18nMgr.GetText("学生工作压力描述：一般", "在岗位上感觉一般，有“娱乐”需求。");
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_01");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Bad:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#462E02>" + Framework.I18nMgr.GetText("中度压力", "中度压力") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("学生工作压力描述：中度压力", "在岗位上感觉到中度压力，“娱乐”需求<color=#CD1616>+1</color>，变化速率<color=#CD1616>+{0}%</color>。",
                                                new object[] { (workStress.workStressStageFator - 1) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_02");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.VeryBad:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#A8661C>" + Framework.I18nMgr.GetText("重度压力", "重度压力") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("学生工作压力描述：重度压力", "在岗位上感觉到重度压力，“娱乐”需求<color=#CD1616>+2</color>，变化速率<color=#CD1616>+{0}%</color>。",
                                                new object[] { (workStress.workStressStageFator - 1) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_03");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Crash:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#A8661C>" + Framework.I18nMgr.GetText("崩溃", "崩溃") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("学生工作压力描述：崩溃", "在岗位上工作压力过大，处于崩溃状态，“娱乐”需求<color=#CD1616>+5</color>，变化速率<color=#CD1616>+{0}%</color>。",
                                                new object[] { (workStress.workStressStageFator - 1) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_04");
                        // Only `Crash` runs the tween. `normalizedTime` is not reset here, so the
                        // tween continues from wherever it currently is.
                        tween.enabled = true;
                        break;
                    // An unlisted stage leaves the tooltip, icon and tween exactly as the previous
                    // refresh set them.
                    default:
                        break;
                }
            }
            else
            {
                // Mirrors the student branch stage for stage. Only the description keys and texts
                // differ; the colours, icons and tween handling are the same.
                switch (workStress.WorkStressStageEnum)
                {
                    case WorkStressStageEnum.VeryGood:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#148278>" + Framework.I18nMgr.GetText("游刃有余", "游刃有余") + "</color>" + "\n"
                            + Framework.I18nMgr.GetText("工作压力描述：游刃有余", "在岗位上感觉游刃有余，<color=#248C00>不需要“职员休息服务”需求</color>。");
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Good:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#148278>" + Framework.I18nMgr.GetText("轻松", "轻松") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("工作压力描述：轻松", "在岗位上感觉轻轻松松，有“职员休息服务”需求，工作精力消耗速率<color=#248C00>-{0}%</color>。",
                                                new object[] { (1 - workStress.workStressStageFator) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Normal:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#248C00>" + Framework.I18nMgr.GetText("一般", "一般") + "</color>" + "\n"
                            + Framework.I18nMgr.GetText("工作压力描述：一般", "在岗位上感觉一般，有“职员休息服务”需求。");
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_01");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Bad:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#462E02>" + Framework.I18nMgr.GetText("中度压力", "中度压力") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("工作压力描述：中度压力", "在岗位上感觉到中度压力，“职员休息服务”需求<color=#CD1616>+1</color>，工作精力消耗速率<color=#CD1616>+{0}%</color>。",
                                                new object[] { (workStress.workStressStageFator - 1) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_02");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.VeryBad:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#A8661C>" + Framework.I18nMgr.GetText("重度压力", "重度压力") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("工作压力描述：重度压力", "在岗位上感觉到重度压力，“职员休息服务”需求<color=#CD1616>+2</color>，工作精力消耗速率<color=#CD1616>+{0}%</color>。",
                                                new object[] { (workStress.workStressStageFator - 1) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_03");
                        tween.enabled = false;
                        tween.normalizedTime = 0;
                        break;
                    case WorkStressStageEnum.Crash:
                        stressTips.OverrideTipsData = Framework.I18nMgr.GetText(
                            "工作压力", "工作压力：")
                            + " <color=#A8661C>" + Framework.I18nMgr.GetText("崩溃", "崩溃") + "</color>" + "\n"
                            + Framework.I18nMgr.GetFormartText("工作压力描述：崩溃", "在岗位上工作压力过大，处于崩溃状态，“职员休息服务”需求<color=#CD1616>+5</color>，工作精力消耗速率<color=#CD1616>+{0}%</color>。",
                                                new object[] { (workStress.workStressStageFator - 1) * 100 });
                        StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_04");
                        tween.enabled = true;
                        break;
                    default:
                        break;
                }
            }

            // At either bound (exactly 0 or exactly 1), or with no trend, both markers are hidden.
            // A `valueUp` other than -1, 0 or 1 matches no branch and leaves the markers as they
            // were.
            if (workStress.Value == 0 || workStress.Value == 1 || workStress.valueUp == 0)
            {
                setUp.SetActive(false);
                setDown.SetActive(false);
            }
            else if (workStress.valueUp == 1)
            {
                setUp.SetActive(true);
                setDown.SetActive(false);
            }
            else if (workStress.valueUp == -1)
            {
                setUp.SetActive(false);
                setDown.SetActive(true);
            }
        }

        private void Update()
        {
            // Refreshes only on frames whose count is a multiple of 5, such as 5, 10 and 15.
            if (Time.frameCount % 5 != 0) { return; }

            RefreshStress();
        }
    }

}
