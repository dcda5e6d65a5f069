/*
 * Drives the research panel. Awake builds one tab per sub technology graph and shows the main
 * technology graph in the stage graph UI. Opening a tab loads that graph into the second graph UI
 * and replays its tween. While enabled, the panel listens to TechnologyModule: point changes and
 * module-count changes rebuild the research widget list at once. A completed research only sets
 * isDirty, which Update handles at most once per frame by refreshing both graphs and the list.
 * Update also rewrites the point labels and the research-status indicator every frame, and
 * researchSpeedTipsAgent builds its tooltip on demand.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.UINs;
using Zennerix.OrganizationSystem;
using Zennerix.School.Subject;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;
using XNode;

namespace ProjectSchoolNs.UINs
{
    // 科技页面
    public class TechnologyPanel : UIPanelBase, IUITreeElement
    {
        // 显示父级技树的部分
        [SerializeField] private TechnologyGraphUI stageTechnologyGraphUI;

        // 显示子级技树部分
        [SerializeField] private TechnologyGraphUI subTechnologyGraphUI;
        
        /// <summary>
        /// Sampled at 0 and then played forward each time a sub graph is opened, so the reveal
        /// replays on every tab switch.
        /// </summary>
        [SerializeField] private TweenPlayer subTechnologyGraphUITween;

        [SerializeField] private TabControl tabControl;
        [SerializeField] private CTabTitle tabTitlePrefab;

        [SerializeField] private ChildSizeLayout childSizeLayout;
        [SerializeField] private ChildSizeLayout stagechildSizeLayout;

        [SerializeField] private TMP_Text researchPointTxt;
        [SerializeField] private TMP_Text currentResearchPointTxt;

		[SerializeField] private ResearchMainUIElement researchMainUIElementPrefab;
        [SerializeField] private Transform researchMainUIElementRoot;

        [SerializeField] private TextMeshProUGUI currentResearchLevel;
        [SerializeField] private Image levelImg;

        [SerializeField] private TipsAgent researchSpeedTipsAgent;
        
        /// <summary>
        /// Created on the first RefreshResearchs call and reused after that.
        /// </summary>
        private SimpleElementContainer<ResearchMainUIElement> researchMainUIElements;

        // 主科目技术图
        private TechnologyGraphProvider mainTeachnologyProvider;
        /// <summary>
        /// Created on the first tab open with that graph. Later opens only swap its NodeGraph.
        /// </summary>
        private TechnologyGraphProvider subTeachnologyProvider;

		/// <summary>
		/// Set when a research completes and cleared in Update, so several completions in one frame
		/// cause one refresh.
		/// </summary>
		private bool isDirty;

        protected override void Awake()
        {
            base.Awake();

            // Tabs are added in SubTechnologies order. ShowElement and FocusNode select tabs by
            // index into this same list.
            foreach (var graph in FrameworkNs.Module<TechnologyModule>.Instance.TechnologyConfig.SubTechnologies)
            {
                var tabTitle = UnityEngine.Object.Instantiate(this.tabTitlePrefab);
                tabTitle.SetOpenCallback(graph, this.OnOpenTechnologyGraph);
                this.tabControl.AddTabTitle(tabTitle);
                tabTitle.SetData(graph.Name.GetText(), graph.Icon);
                tabTitle.TabTitleEvent.Alias = "research tab " + graph.Name.Value;
                // The red-point path is keyed by the graph id, e.g. "Technology." followed by the
                // id.
                tabTitle.RedPointDisplay.FullName = $"Technology.{graph.Id}";
            }

            this.mainTeachnologyProvider ??= new TechnologyGraphProvider(FrameworkNs.Module<TechnologyModule>.Instance.TechnologyConfig.MainTechnology, true);

			this.stageTechnologyGraphUI.SetData(this.mainTeachnologyProvider);
            // Returning null when there is no current research shows no tooltip. Otherwise a tips
            // instance is filled with the current item's icon, name, points, expected days and
            // slow warning.
            this.researchSpeedTipsAgent.GetTips += () =>
            {
                
                if (!FrameworkNs.Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var currentData))
                {
                    return null;
                }
                var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<ResearchSpeedTips>();
                tips.researchIcon.sprite = TechnologyModule.GetIcon(currentData.Data);
                tips.researchNameText.text = currentData.Data.GetName();
                // The total is printed with no decimals over the recommended points, so a total of
                // 123.6 shows as "124/" followed by the recommended value.
                tips.researchPointText.text = $"{FrameworkNs.Module<TechnologyModule>.Instance.TotalResearchPoint:0}/{currentData.Data.RecommendedResearchPoints}";
                if (FrameworkNs.Module<TechnologyModule>.Instance.IsCurrentSlow())
                {
                    tips.researchPointText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
                else
                {
                    tips.researchPointText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }

                var daysLeftAll = FrameworkNs.Module<TechnologyModule>.Instance.CalculateDaysLeftAll(currentData);
                // "0.#" keeps at most one decimal, so 3.0 prints "3" and 2.46 prints "2.5".
                var str = daysLeftAll.ToString("0.#");
                tips.expectedTimeText.text =  Framework.I18nMgr.GetFormartText("X天", "{0}天", str);

                tips.warning.SetActive(FrameworkNs.Module<TechnologyModule>.Instance.IsCurrentSlow());

                // Uses the same three-state logic as the panel header, so the tooltip and the
                // panel agree.
                this.SetResearchLevel(tips.currentResearchLevel, tips.levelImg);
                return tips.gameObject;
            };
        }

        private void OnOpenTechnologyGraph(TechnologyGraph technologyGraph)
        {
            this.subTeachnologyProvider ??= new TechnologyGraphProvider(technologyGraph, false);
            this.subTeachnologyProvider.NodeGraph = technologyGraph;
            this.subTechnologyGraphUI.SetData(this.subTeachnologyProvider);
            // Resetting to the start before playing forward keeps the animation from continuing
            // from where the last tab left it.
            this.subTechnologyGraphUITween.Sample(0);
            this.subTechnologyGraphUITween.SetForwardDirectionAndEnabled();
            // The graph content changed, so both size layouts are marked for recalculation.
            this.childSizeLayout.SetDirty();
			this.stagechildSizeLayout.SetDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Unlock state and total points are refreshed before the first RefreshResearchs, so
            // the panel opens with current data. The handlers added below are removed in
            // OnDisable.
            FrameworkNs.Module<TechnologyModule>.Instance.RefreshUnlockState();
            this.childSizeLayout.SetDirty();
			this.stagechildSizeLayout.SetDirty();
			FrameworkNs.Module<TechnologyModule>.Instance.RefreshTotalResearchPoint();
            this.RefreshResearchs();
            FrameworkNs.Module<TechnologyModule>.Instance.OnResearchCompleted += this.OnResearchCompleted;
            FrameworkNs.Module<TechnologyModule>.Instance.OnResearchPointChanged += this.RefreshResearchs;
            FrameworkNs.Module<TechnologyModule>.Instance.OnResearchModuleCountChanged += this.RefreshResearchs;
        }

        protected override void OnDisable()
        {
            FrameworkNs.Module<TechnologyModule>.Instance.OnResearchCompleted -= this.OnResearchCompleted;
            FrameworkNs.Module<TechnologyModule>.Instance.OnResearchPointChanged -= this.RefreshResearchs;
            FrameworkNs.Module<TechnologyModule>.Instance.OnResearchModuleCountChanged -= this.RefreshResearchs;
            base.OnDisable();
        }

        private void OnResearchCompleted(IReadOnlyTechnologyItemInfo obj)
        {
            // Only flags the change. The graph refresh is deferred to Update.
            this.isDirty = true;
        }
        
        void Update()
        {
            if (this.isDirty)
            {
                this.isDirty = false;
                this.stageTechnologyGraphUI.RefreshUI();
                this.subTechnologyGraphUI.RefreshUI();
                this.RefreshResearchs();
            }

            // Rewritten every frame, independent of the point-changed event.
            currentResearchPointTxt.text = FrameworkNs.Module<TechnologyModule>.Instance.TotalResearchPoint.ToString("0");
            researchPointTxt.text = FrameworkNs.Module<TechnologyModule>.Instance.TotalResearchPoint.ToString("0");
            this.SetResearchLevel(this.currentResearchLevel, this.levelImg);
        }

        /// <summary>
        /// Three states: with no current research, bad colour and the yellow-point sprite; when
        /// research is slow, normal colour and the verylow icon; otherwise, good colour and the
        /// middle icon.
        /// </summary>
        private void SetResearchLevel(TextMeshProUGUI text, Image icon)
        {
            if (FrameworkNs.Module<TechnologyModule>.Instance.CurrentTechnologyItemInfo == null)
            {
                text.text = FrameworkNs.Framework.I18nMgr.GetText("无研究项目");
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                icon.sprite = SpriteTable.GetSprite("I_main_icon_YellowPoint_00");
            }
            else if (FrameworkNs.Module<TechnologyModule>.Instance.IsCurrentSlow())
            {
                text.text = FrameworkNs.Framework.I18nMgr.GetText("缓慢");
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                icon.sprite = SpriteTable.GetCourseDifficutyIcon(LevelRank.verylow);
            }
            else
            {
                text.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                icon.sprite = SpriteTable.GetCourseDifficutyIcon(LevelRank.middle);
            }
        }

        void RefreshResearchs()
        {
            researchPointTxt.text = FrameworkNs.Module<TechnologyModule>.Instance.TotalResearchPoint.ToString("0");
            currentResearchPointTxt.text = FrameworkNs.Module<TechnologyModule>.Instance.TotalResearchPoint.ToString("0");

            researchMainUIElements ??= new SimpleElementContainer<ResearchMainUIElement>(this.researchMainUIElementPrefab,
                                         this.researchMainUIElementRoot);

            // Each research widget entry takes one element from this scope, which is disposed when
            // the method returns.
            using var initScope = researchMainUIElements.InitVisibleElementByScope();
            foreach (var (_, technologyData) in FrameworkNs.Module<TechnologyModule>.Instance.ResearchWidgets)
            {
                initScope.TakeOne().SetData(technologyData);
            }
        }

        void Start()
        {
            // Clears any selection, then selects the first sub-graph tab.
            tabControl.UnselectTab();
            tabControl.SelectTab(0);
            this.childSizeLayout.SetDirty();
            this.stagechildSizeLayout.SetDirty();
        }

        public void ShowElement(string path)
        {
            var index = FrameworkNs.Module<TechnologyModule>.Instance.TechnologyConfig.SubTechnologies.FindIndex(t => t.Name.Value == path);
            tabControl.SelectTab(index);
        }

        public void FocusNode(TechnologyNode technologyNode)
        {
            // Finds the sub graph whose nodes contain the target and does nothing when no graph
            // contains it.
            var index = FrameworkNs.Module<TechnologyModule>.Instance.TechnologyConfig.SubTechnologies.FindIndex(t => t.nodes.Contains(technologyNode));
            if (index < 0)
            {
                return;
            }
            tabControl.SelectTab(index);
            // Forces the layout of the newly selected graph to be built before FocusElement works
            // on it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.subTechnologyGraphUI.Content);
            this.subTechnologyGraphUI.FocusElement(technologyNode);
        }
    }
}
