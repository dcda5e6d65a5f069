/*
 * Shows one teacher of the current class on the lesson-plan screen and lets the player replace
 * that teacher or send them to cultivation. It renders the portrait, a gender colour, a category
 * background and the teaching ability. Replacement runs through the character slot: GetCandidates
 * supplies other teachers of the same category, and the chosen one is swapped into the class plan
 * with ReplaceAll. A message box asks how to proceed when the new teacher clashes with a lesson
 * slot. Most handlers read curCharacter right after base.SetData, and they reach the class through
 * planUI, which the owning plan UI must assign at runtime. Hover tips highlight the lesson cells
 * taught by this teacher, and DestoryTipsData clears them again.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClassTeacherCard : CharacterCardV2NoOdin
    {
        public Image characterIcon;
        public Image sexBG;
        public Image iconBg;
        public TextMeshProUGUI teachingAbilityTxt;
        /// <summary>
        /// Character picker; Awake wires its candidate pool and its selection and tips callbacks.
        /// </summary>
        public UI_CharacterSlot_Single slot;
        public RedPointNs.RedPointDisplay RedPointDisplay;

        /// <summary>
        /// Supplies CurClass and the lesson cells; it is not serialized, so it is only valid once
        /// code assigns it.
        /// </summary>
        [NonSerialized]
        public ClassLessonPlanUI planUI;
        /// <summary>
        /// Alias this card is registered under, kept so SetData can leave the old category and
        /// OnDestroy can unregister.
        /// </summary>
        string alias;
        /// <summary>
        /// Tips object returned by the base class while hover tips are open; null otherwise, so a
        /// click knows whether to close them.
        /// </summary>
        GameObject tips;

        protected override void Awake()
        {
            base.Awake();
            // The candidate list is built on demand each time the slot asks for it, so it reflects
            // the current staff.
            slot.OnGetCharacterPool = GetCandidates;
            // When teacher c is picked, nothing happens if the class has no plan or the card has
            // no teacher. If c clashes with the active layer of any slot, the player chooses in a
            // message box. Otherwise every lesson of curCharacter is moved to c with force set.
            slot.onSetCharacter = (c) =>
            {
                if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(planUI.CurClass, out var currentPlan))
                {
                    return;
                }
                if (curCharacter == null)
                {
                    return;
                }
                // The loop stops at the first conflicting slot and hands the decision to the
                // message box, so the direct ReplaceAll below is skipped.
                foreach (var slot in currentPlan.LessonSlots)
                {
                    if (ClassLessonPlan.CheckTeacherConflict(c, slot.ActiveLayer))
                    {
                        ChangeAllTeacherButConflict(c);
                        return;
                    }
                }
                currentPlan.ReplaceAll(curCharacter, c, true);
            };
            // Tips are filled only for teachers, and only when the class has a plan.
            slot.onShowCharacterTips += (character) =>
            {
                if (character.Job is not Teacher teacher)
                {
                    return;
                }
                if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(planUI.CurClass, out var currentPlan))
                {
                    return;
                }
                CharacterTips.Instance.characterUIInfoHq.teacherTeachTips.SetData(teacher, currentPlan);
            };
        }

        /// <summary>
        /// Each button reads curCharacter when it is pressed, not when the box opens. The force-all
        /// choice passes true to ReplaceAll, and the replace-only-what-can-be-replaced choice
        /// passes false.
        /// </summary>
        private void ChangeAllTeacherButConflict(CharacterEntity newTeacher)
        {
            if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(planUI.CurClass, out var plan))
            {
                return;
            }
            CommonMessageBox.NewBox(
                Framework.I18nMgr.GetText("替换教师"),
                Framework.I18nMgr.GetText("该老师在别的班里被占用"),
                null,
                new CommonButton.CommonButtonConfig[]
                {
                        new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("强制替换所有"), () =>
                        {
                            plan.ReplaceAll(curCharacter, newTeacher, true);
                        }),
                        new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("只替换可替换的"), () =>
                        {
                            plan.ReplaceAll(curCharacter, newTeacher, false);
                        }),
                });
        }

        /// <summary>
        /// SetData indexes this array with (int)teacher.CategoryType, so the entries must follow
        /// the enum's declared order and cover every value, or the lookup returns the wrong alias
        /// or goes out of range.
        /// </summary>
        static readonly string[] categoryTypeAlias = new string[]
            {
                nameof(ClassTeacherCard) + ' ' + CourseNs.CategoryType.science,
                nameof(ClassTeacherCard) + ' ' + CourseNs.CategoryType.culture,
                nameof(ClassTeacherCard) + ' ' + CourseNs.CategoryType.sports,
                nameof(ClassTeacherCard) + ' ' + CourseNs.CategoryType.arts,
                nameof(ClassTeacherCard) + ' ' + CourseNs.CategoryType.other,
            };

        /// <summary>
        /// For a non-teacher, only the base setup runs, so the icon, colours and alias from earlier
        /// data stay as they were.
        /// </summary>
        public override void SetData(CharacterEntity character)
        {
            base.SetData(character);
            var teacher = character?.Job as Teacher;
            if (teacher == null)
            {
                return;
            }
            characterIcon.sprite = curCharacter.CharacterInfo.Icon;

            // sexBG and iconBg are optional, and a Sex value not listed below keeps the previous
            // colour.
            if (sexBG)
            {
                switch (curCharacter.CharacterInfo.Sex)
                {
                    case Sex.male:
                        sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_male;
                        break;
                    case Sex.female:
                        sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_female;
                        break;
                    case Sex.other:
                        sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_othergender;
                        break;
                    default:
                        break;
                }
            }
            if (iconBg != null)
            {
                iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict(teacher.CategoryType);
            }

            // 分类显示
            if (string.IsNullOrEmpty(alias) == false)
            {
                // Unregistering first keeps the card under one category alias at a time when it is
                // reused for a teacher of another category.
                SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
            }
            alias = categoryTypeAlias[(int)teacher.CategoryType];
            SceneObjectLibrary.AddAliasEntities(alias, gameObject);
        }

        /// <summary>
        /// The ability is truncated to int before it is shown and compared. For example, ability
        /// 59.7 against a requirement of 59.5 shows 59 in red, although the raw value would pass.
        /// </summary>
        public void SetRequiredAbility(float required)
        {
            if (curCharacter.Job is not Teacher teacher)
            {
                return;
            }
            var current = (int)teacher.GetAbilityValueFromType(StaffAbilityType.TeachingAbility);
            teachingAbilityTxt.text = current.ToString();

            if (current < required)
            {
                teachingAbilityTxt.color = Color.red;
            }
            else
            {
                teachingAbilityTxt.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
            }
        }

        /// <summary>
        /// Highlights every lesson cell whose designated teacher is this card's teacher. It then
        /// builds the base tips, fills their teaching section from the class plan, and keeps the
        /// tips object so a later click can close it.
        /// </summary>
        public override GameObject GetTipsData()
        {
            foreach (var cell in planUI.GetAllLessonCells())
            {
                if (cell.GenericData.DesignatedTeacher == curCharacter)
                {
                    cell.teacherHighlight.HighLight(cell);
                }
            }
            tips = base.GetTipsData();
            if (planUI && Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(planUI.CurClass, out var teacherClassPlan))
            {
                CharacterTips.Instance.characterUIInfoHq.teacherTeachTips.SetData((curCharacter.Job as Teacher), teacherClassPlan);
            }
            return tips;
        }

        /// <summary>
        /// Closes the highlight on every lesson cell, not only the highlighted ones, and forgets
        /// the tips object.
        /// </summary>
        public override void DestoryTipsData(GameObject destoryObject)
        {
            base.DestoryTipsData(destoryObject);
            foreach (var cell in planUI.GetAllLessonCells())
            {
                cell.teacherHighlight.Close();
            }
            tips = null;
        }

        /// <summary>
        /// Only a left click opens the edit menu. The replace entry is enabled only when another
        /// teacher of the same category exists. The cultivation entry shows either an in-progress
        /// label or the occupancy as current/total, and its disabled reason is hidden while this
        /// teacher is cultivating.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            var teacherCandidates = this.GetCandidates();
            // For a non-teacher GetCandidates returns null; null?.Count > 0 is then false, so the
            // replace entry is disabled.
            var hasOtherTeacher = teacherCandidates?.Count > 0;

            var canCultivate = this.CanCultivate(out var isCultivating, out var current, out var total);
            CommonUIMenu.NewMenu(transform as RectTransform,
                Framework.I18nMgr.GetText("授课教师编辑"),
                new CommonUIMenu.CommonUIMenuElement[]
                {
                    new CommonUIMenu.CommonUIMenuElement("I_icon_Teacher_small",
                    Framework.I18nMgr.GetText("替换教师"),
                    slot.OpenSelectList,
                    hasOtherTeacher,
                    hasOtherTeacher ? null : Framework.I18nMgr.GetText("无教师可供替换")),
                    new CommonUIMenu.CommonUIMenuElement("I_icon_TeacherProperty_CultivatingAbility_middle",

                    isCultivating ? Framework.I18nMgr.GetText("进修中") : Framework.I18nMgr.GetText("去进修") + $"({current}/{total})",
                    Cultivate,
                    canCultivate,
                    canCultivate || isCultivating ? null : Framework.I18nMgr.GetText("无空缺的进修位置"),
                    "alias进修能力")
                });
            // Open hover tips and their cell highlights are dismissed once the menu is shown.
            if (tips != null)
            {
                DestoryTipsData(tips);
            }
        }

        /// <summary>
        /// Walks every plan of every cultivation widget: total counts all plans and current counts
        /// those neither idle nor finished. It returns true only when a plan is free and this
        /// teacher occupies none. For example, one idle plan and two plans busy with others give
        /// current 2, total 3 and true.
        /// </summary>
        bool CanCultivate(out bool isCultivating, out int current, out int total)
        {
            var res = false;
            current = 0;
            total = 0;
            isCultivating = false;
            foreach (var widget in Module<CertificateNs.CultivationModule>.Instance.cultivationWidgets)
            {
                foreach (var plan in widget.CultivationPlans)
                {
                    total++;
                    if (plan.State == CertificateNs.CultivationPlanState.idle
                        || plan.State == CertificateNs.CultivationPlanState.finish)
                    {
                        res = true;
                    }
                    else if (plan.Staff?.CharacterEntity == curCharacter)
                    {
                        isCultivating = true;
                        current++;
                    }
                    else
                    {
                        current++;
                    }
                }
            }
            return res && !isCultivating;
        }

        /// <summary>
        /// Opens the start panel for teaching ability on the first idle or finished plan found
        /// while scanning organizations, and does nothing if none is free.
        /// </summary>
        void Cultivate()
        {
            foreach (var org in Module<OrganizationModule>.Instance.OrganizationDict.Values)
            {
                if (org is not Organization organization)
                {
                    continue;
                }
                if (!organization.TryGetModule<CultivationWidget>(out var widget))
                {
                    continue;
                }
                foreach (var plan in widget.CultivationPlans)
                {

                    if (plan.State == CertificateNs.CultivationPlanState.idle
                        || plan.State == CertificateNs.CultivationPlanState.finish)
                    {
                        UI_CultivationPlanBlock.ShowStartPanel(plan, curCharacter.Job as Teacher, StaffAbilityType.TeachingAbility);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every other teacher in the same category as the card's teacher, or null when the
        /// card's character is not a teacher; a new list is built on each call.
        /// </summary>
        List<CharacterEntity> GetCandidates()
        {
            var staff = curCharacter.Job;
            if (staff is not Teacher teacher)
            {
                return null;
            }
            var res = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Where(c =>
            {
                if (c.Job is not Teacher candidateTeacher)
                {
                    return false;
                }
                if (c == curCharacter)
                {
                    return false;
                }
                if (candidateTeacher.CategoryType != teacher.CategoryType)
                {
                    return false;
                }
                return true;
            });
            return res.ToList();
        }

        private void OnDestroy()
        {
            // Drops the card from the alias registered in SetData when the object is destroyed.
            SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
        }
    }
}
