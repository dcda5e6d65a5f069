/*
 * Drives the research status bar shown for a research organization: it displays the technology
 * currently being researched, or an empty view, together with its state and progress. SetData
 * supplies the organization and its ResearchWidget, and until it is called the researching view is
 * not filled. The bar refreshes itself when enabled, again every frame in Update, and whenever a
 * research-state event arrives. Progress events only move the slider when they belong to the
 * current research. The buttons either open the technology panel or switch the surrounding page
 * panel to the crew page so researchers can be assigned.
 */
using System;
using FrameworkNs;
using FrameworkNs.EventNs;
using Zennerix;
using Zennerix.CommonUI;
using Zennerix.School.Subject;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.OrganizationSystem
{
    public class ResearchModuleBar : MonoBehaviour, IEventListener
    {
        public Button SelectResarch;
        public Button ResearchBlock;
        public Image ResearchIcon;
        public Image StateBG;
        public SampleSlider ResearchProgress;
        public TextMeshProUGUI StateText;
        public TextMeshProUGUI TechnologyName;
        public GameObject EmptyBlock;
        public GameObject ResearchingBlock;
        public Button SelectTeacherBtn;

        /// <summary>
        /// Set only by SetData, together with organization. UpdateResearch treats null here as "no
        /// data yet" and returns early, which also keeps it from reading organization before it is
        /// assigned.
        /// </summary>
        private ResearchWidget ResearchWidget;

        //组织
        private Organization organization;

        private void Awake()
        {
            // Both the select button and the whole research block lead to the same technology
            // panel.
            SelectResarch.onClick.AddListener(OpenResearchingWindow);
            ResearchBlock.onClick.AddListener(OpenResearchingWindow);
            SelectTeacherBtn.onClick.AddListener(JumpToCrewPage);
        }

        private void OnEnable()
        {
            // Registration is paired with the unregistration in OnDisable, so a hidden bar
            // receives no events; the immediate refresh afterwards covers any change that happened
            // while it was disabled.
            this.Register<TechnologyLogicEvent, ResearchStateChangedEA>(TechnologyLogicEvent.OnResearchStateChanged,
                OnResearchStateChanged);
            this.Register<TechnologyLogicEvent, ResearchProgressChangedEA>(TechnologyLogicEvent.OnResearchProgressChanged,
                OnResearchProgressChanged);
            UpdateResearchState();
        }


        private void OnDisable()
        {
            this.Unregister<TechnologyLogicEvent, ResearchProgressChangedEA>(
                TechnologyLogicEvent.OnResearchProgressChanged, OnResearchProgressChanged);
            this.Unregister<TechnologyLogicEvent, ResearchStateChangedEA>(TechnologyLogicEvent.OnResearchStateChanged,
                OnResearchStateChanged);
        }

        private void Update()
        {
            // Polling every frame keeps the text, colours and icon current even when no event is
            // raised, for example when IsResearchWorkTime changes.
            UpdateResearchState();
        }

        private void OnResearchStateChanged(ResearchStateChangedEA args)
        {
            UpdateResearchState();
        }

        private void OnResearchProgressChanged(ResearchProgressChangedEA args)
        {
            // Progress events can arrive for research that is not the current one; those are
            // ignored so the slider only shows the active research.
            if (args.Id == Module<TechnologyModule>.Instance.CurrentResearchId)
            {
                UpdateResearchProgress(args.Progress);
            }
        }

        private void UpdateResearchState()
        {
            // With a current research, the node's details and its stored progress are shown;
            // without one, the empty view replaces the researching view.
            if (Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out IReadOnlyTechnologyItemInfo info))
            {
                UpdateResearch(info.Data);
                UpdateResearchProgress(info.Progress);
            }
            else
            {
                ShowEmptyResearch();
            }
        }

        private void UpdateResearch(TechnologyNode technologyNode)
        {
            // Returns before SetData has run. Note that UpdateResearchState still sets the
            // progress slider in that case.
            if (ResearchWidget == null)
            {
                return;
            }

            EmptyBlock.SetActive(false);
            ResearchingBlock.SetActive(true);
            TechnologyName.text = technologyNode.GetName();
            ResearchIcon.sprite = GetResearchIcon(technologyNode);
            ResearchIcon.gameObject.SetActive(true);


            // The state is chosen by overriding in sequence, so the last matching check wins:
            // "waiting" by default, then "no researchers" when the organization has zero members,
            // then "researching" during research work time. For example, zero members during work
            // time shows "researching" and hides the teacher button. When neither check matches,
            // the teacher button keeps whatever visibility it already had.
            string stateStr = Framework.I18nMgr.GetText("等待中");
            StateText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;

            StateBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_notgood, 0.5f);
            if (organization.GetMembers().Count == 0) // 研究员数量为 0
            {
                stateStr = Framework.I18nMgr.GetText("无研究人员");
                StateText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                StateBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_bad, 0.5f);
                SelectTeacherBtn.gameObject.SetActive(true);
            }
            if (Module<TechnologyModule>.Instance.IsResearchWorkTime)
            {
                stateStr = Framework.I18nMgr.GetText("研究中");
                StateText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                StateBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.5f);
                SelectTeacherBtn.gameObject.SetActive(false);
            }

            StateText.text = stateStr;
        }

        /// <summary>
        /// 获取研究图标
        /// </summary>
        private Sprite GetResearchIcon(TechnologyNode technologyNode)
        {
            // Icon priority: a stage node uses its own icon; otherwise the icon comes from the
            // first entry of the first non-empty unlock list, checked in this order:
            // organizations, building styles, subjects. A node with none of these gets the default
            // furniture sprite.
            if (Module<TechnologyModule>.Instance.TryGetTechnologyItemInfo(technologyNode.Id, out IReadOnlyTechnologyItemInfo itemInfo)
                && itemInfo.IsStage)
            {
                return technologyNode.icon;
            }


            UnlockDataContent unlockContent = technologyNode.unlockContent;
            // 如果存在可解锁的组织，则返回首个组织的图标
            if (unlockContent?.UnlockOrganizationIds != null && unlockContent.UnlockOrganizationIds.Length > 0)
            {
                // Only the first unlockable organization is looked up. If the template is missing
                // or is not an Organization, the method falls through to the node's own icon at
                // the end.
                long organizationId = unlockContent.UnlockOrganizationIds[0];
                if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(
                        organizationId, out OrganizationBase organizationBase))
                {
                    if (organizationBase is Organization organization)
                    {
                        return organization.GetIcon();
                    }
                }
            }
            // 如果存在可解锁的装饰，则返回首个装饰的图标
            else if (unlockContent?.UnlockBuildingStyle != null && unlockContent.UnlockBuildingStyle.Length > 0)
            {
                var buildingStyle = BuildingSubModule.GetBuildingStyleById(unlockContent.UnlockBuildingStyle[0]);
                return buildingStyle.icon;
            }
            // 如果存在可解锁的课程，则返回首个课程的图标
            else if (unlockContent?.UnlockSubject != null && unlockContent.UnlockSubject.Length > 0)
            {
                Course course;
                // The lookup result is not checked, so an unknown course yields a null sprite
                // rather than a fallback.
                Module<LessonModule>.Instance.TryGetCourse(unlockContent.UnlockSubject[0], out course);
                return course?.iconBig;
            }
            else
            {
                // 获取默认图标
                Singleton<GameAssetManager>.Instance.TryGetManualSprite("FurnitureDefault", out var tmp);
                return tmp;
            }

            // Reached only from the organization branch when the template lookup fails or the
            // template is not an Organization.
            return technologyNode.icon;
        }

        /// <summary>
        /// 显示无项目进行研究界面
        /// </summary>
        private void ShowEmptyResearch()
        {
            // Hides the researching block and icon but does not touch SelectTeacherBtn or the
            // slider.
            EmptyBlock.SetActive(true);
            ResearchingBlock.SetActive(false);
            ResearchIcon.gameObject.SetActive(false);
            StateText.text = Framework.I18nMgr.GetText("未设置研究项目");
            StateText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
            StateBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_notgood, 0.5f);
        }

        /// <summary>
        /// 更新科技研究//
        /// </summary>
        private void UpdateResearchProgress(float progress)
        {
            ResearchProgress.value = (progress);
        }

        private void OpenResearchingWindow()
        {
            // Clears the whole UI state stack before pushing, so the technology panel becomes the
            // only open state.
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
        }

        private void JumpToCrewPage()
        {
            // Passing true also searches inactive parents. Without such a page panel, the button
            // does nothing.
            var parentPageView = this.GetComponentInParent<CommonPagePanelV2>(true);
            if(parentPageView == null)
                return;
    
            parentPageView.SelectPanel("02_CrewPage");
        }



        /// <summary>
        /// Called from the ResearchWidget inspector provider right after the bar is instantiated;
        /// it refreshes immediately so the first frame already shows the correct view.
        /// </summary>
        public void SetData(Organization organization, ResearchWidget researchWidget)
        {
            this.organization = organization;
            this.ResearchWidget = researchWidget;
            UpdateResearchState();
        }
    }
}
