/*
 * Shows one teacher place in a research organization card, bound to a context that either names a
 * character or is marked empty, plus the owning ResearchWidget. A filled element shows the
 * portrait, the name, the floored researching ability and a working or idle status. It subscribes
 * to the technology module's state event only while bound to a non-empty context. Clicking an
 * empty place selects the organization and opens its crew page. Clicking a teacher selects the
 * character and opens a one-entry menu, where CanCultivate decides whether the entry is enabled
 * and Cultivate opens the start panel for a free plan.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// The data given to one teacher element. When IsEmpty is set, CharacterEntity is left unset
    /// and only ResearchWidget is used.
    /// </summary>
    public class ResearchTeacherUIElementContext
    {
        public bool IsEmpty;
        public CharacterEntity CharacterEntity;
        public Zennerix.OrganizationSystem.ResearchWidget ResearchWidget;
    }

    public class ResearchTeacherUIElement : DataUIBase<ResearchTeacherUIElementContext>, I_Tipsable
    {
        [SerializeField] private GameObject contentGo;
        [SerializeField] private GameObject emptyGo;
        [SerializeField] private Image iconImg;
        [SerializeField] private Image BG;
        [SerializeField] private TMP_Text nameTxt;
        [SerializeField] private TMP_Text researchPointTxt;
        [SerializeField] private TMP_Text statusTxt;
        [SerializeField] private Button teacherBtn;

        private void Awake()
        {
            if (teacherBtn)
            {
                teacherBtn.onClick.AddListener(OnClickTeacher);
            }
        }

        private void OnClickTeacher()
        {
            if (GenericData == null)
            {
                return;
            }

            // With the Large UI scale, clicks on teacher places are ignored.
            if (Singleton<SettingNs.GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.ModifyValue ==
                SettingNs.UIScale.Large)
            {
                return;
            }

            if (GenericData.IsEmpty)
            {
                Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SelectObject(GenericData.ResearchWidget.organization);
                ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
            }
            else
            {
                // The out values feed the menu label: an in-training text if this teacher is in a
                // plan, otherwise the go-train text with "(current/total)" busy plans.
                var canCultivate = CanCultivate(out var isCultivating, out var current, out var total);
                Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SelectObject(GenericData.CharacterEntity);

                CommonUIMenu.NewMenu(transform as RectTransform, FrameworkNs.Framework.I18nMgr.GetText("教师编辑"), new CommonUIMenu.CommonUIMenuElement[1]
                {
                    new CommonUIMenu.CommonUIMenuElement(
                        "I_icon_TeacherProperty_CultivatingAbility_middle", isCultivating
                            ? FrameworkNs.Framework.I18nMgr.GetText("进修中")
                            : FrameworkNs.Framework.I18nMgr.GetText("去进修") + string.Format("({0}/{1})", current, total), Cultivate, canCultivate,
                        canCultivate ? null : FrameworkNs.Framework.I18nMgr.GetText("无空缺的进修位置"), "alias进修能力")
                }, "CommonUIMenu");
            }
        }


        /// <summary>
        /// Counts every cultivation plan into total. Idle or finished plans only mark that a free
        /// place exists, while every other plan adds to current. Example: one idle plan, one
        /// holding this teacher and one holding someone else give total 3 and current 2, with
        /// canCultivate and isCultivating both true, so the method returns false.
        /// </summary>
        bool CanCultivate(out bool isCultivating, out int current, out int total)
        {
            bool canCultivate = false;
            current = 0;
            total = 0;
            isCultivating = false;
            foreach (var cultivationWidget in Module<CertificateNs.CultivationModule>.Instance.cultivationWidgets)
            {
                foreach (var cultivationPlan in cultivationWidget.CultivationPlans)
                {
                    total++;
                    if (cultivationPlan.State == CertificateNs.CultivationPlanState.idle || cultivationPlan.State == CertificateNs.CultivationPlanState.finish)
                    {
                        canCultivate = true;
                    }
                    else if (cultivationPlan.Staff?.CharacterEntity == GenericData.CharacterEntity)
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


            // The menu entry is enabled only if a free plan exists and this teacher is not already
            // in one.
            return canCultivate && !isCultivating;
        }


        /// <summary>
        /// Scans organizations for the first Organization with a CultivationWidget module that has
        /// an idle or finished plan. It opens the start panel for that plan with this teacher and
        /// the researching ability, and returns so that only one panel opens. If no such plan is
        /// found, nothing happens.
        /// </summary>
        void Cultivate()
        {
            foreach (var organizationBase in Module<OrganizationalNs.OrganizationModule>.Instance.OrganizationDict.Values)
            {
                if (organizationBase is OrganizationalNs.Organization organization && organization.TryGetModule(out OrganizationalNs.CultivationWidget cultivationWidget))
                {
                    foreach (var cultivationPlan in cultivationWidget.CultivationPlans)
                    {
                        if (cultivationPlan.State == CertificateNs.CultivationPlanState.idle || cultivationPlan.State == CertificateNs.CultivationPlanState.finish)
                        {
                            UI_CultivationPlanBlock.ShowStartPanel(cultivationPlan, GenericData.CharacterEntity
                                   .Job as ProjectSchoolNs.CharacterNs.Teacher, ProjectSchoolNs.CharacterNs.StaffAbilityType.ResearchingAbility);
                            return;
                        }
                    }
                }
            }
        }

        protected override void BeforeChangeData(ResearchTeacherUIElementContext oldData)
        {
            base.BeforeChangeData(oldData);
            // Empty contexts are never subscribed in AfterChangeData, so they are skipped here to
            // keep subscriptions balanced.
            if (oldData == null || oldData.IsEmpty)
            {
                return;
            }

            Module<TechnologyModule>.Instance.OnResearchStateChanged -= RefreshUI;
        }

        protected override void AfterChangeData(ResearchTeacherUIElementContext newData)
        {
            base.AfterChangeData(newData);
            if (newData == null || newData.IsEmpty)
            {
                return;
            }

            Module<TechnologyModule>.Instance.OnResearchStateChanged += RefreshUI;
        }

        protected override void RefreshUI(ResearchTeacherUIElementContext data)
        {
            if (data == null)
            {
                return;
            }

            if (data.IsEmpty)
            {
                contentGo.SetActive(false);
                emptyGo.SetActive(true);
                // Empty places use the module background colour and filled places use white.
                BG.color = ColorPlatteUtil.GlobalTable.ModuleBG;
                return;
            }
            else
            {
                contentGo.SetActive(true);
                emptyGo.SetActive(false);
                BG.color = Color.white;
            }

            iconImg.sprite = data.CharacterEntity.CharacterInfo.Icon;
            nameTxt.text = data.CharacterEntity.Name;
            var teacher = data.CharacterEntity.CharacterInfo.Job as ProjectSchoolNs.CharacterNs.Teacher;
            // The ability is floored before display, so 12.9 shows as 12.
            researchPointTxt.text = Mathf.FloorToInt(teacher.ResearchingAbility.Value).ToString("0");
            statusTxt.text = Module<TechnologyModule>.Instance.IsResearchWorkTime ? FrameworkNs.Framework.I18nMgr.GetText("研究中") : FrameworkNs.Framework.I18nMgr.GetText("空闲");
            // The status shows the good key colour during research work time, and black at 0.8
            // alpha otherwise.
            statusTxt.color = Module<TechnologyModule>.Instance.IsResearchWorkTime ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorHelper.ReplateA(Color.black, 0.8f);
        }

        /// <summary>
        /// For a teacher this reuses the shared CharacterTips instance, filling and activating it.
        /// For an empty place it returns a localized text tip.
        /// </summary>
        public GameObject GetTipsData()
        {
            if (GenericData.CharacterEntity != null)
            {
                CharacterTips.Instance.SetData(GenericData.CharacterEntity);
                CharacterTips.Instance.gameObject.SetActive(true);
                return CharacterTips.Instance.gameObject;
            }
            else
            {
                return TipsUtility.GetTextTips(FrameworkNs.Framework.I18nMgr.GetText("未分配"));
            }
        }

        /// <summary>
        /// Hides the returned tooltip object and moves it under UI_Main's TopGroup, taking it out
        /// of whatever parent the tooltip system gave it.
        /// </summary>
        public void DestoryTipsData(GameObject obj)
        {
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(UI_Main.Instance.TopGroup);
        }
    }
}
