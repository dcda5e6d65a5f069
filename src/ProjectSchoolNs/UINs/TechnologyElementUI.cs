/*
 * Renders one technology node of a research graph as a clickable block and keeps it in step with
 * the research module. SetData from the base class feeds RefreshUI, which reads unlock, research
 * and progress state from TechnologyModule. RefreshUI fills the name, icon, progress bar,
 * remaining-time texts, lock and finished marks, attached-source icons, function icons and a
 * category background colour. While enabled, the block listens to research state, research
 * progress and currency events, and re-sets or patches itself when they concern its own node. The
 * research button acts on the node's unlock state and asks for a purchase confirmation where one
 * is needed, while the close button pauses research.
 */
using System;
using FrameworkNs.EventNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using UnityExtensions.Tween;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs
{
    public class TechnologyElementUI : GraphNs.GraphElementUIBase<Zennerix.School.Subject.TechnologyNode>, IEventListener
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image progress;
        /// <summary>
        /// Tinted in RefreshUI by what the node unlocks: an organization colour, a building-style
        /// colour, or the furniture colour as fallback.
        /// </summary>
        [SerializeField] private Image blockTypeBG;//类型底色

        [SerializeField] private TextMeshProUGUI TecName;
        [SerializeField] private GameObject isUnlockTag;
        [SerializeField] private TextMeshProUGUI progress_txt;
        [SerializeField] private GameObject inResearchMark;
        [SerializeField] private TweenPlayer tween;

        [SerializeField] private GameObject Lock;
        [SerializeField] private GameObject ProgressGroup;
        [SerializeField] private Button researchBtn;
        [SerializeField] private Button closeBtn;
        [SerializeField] private Transform sourcesIconRoot;
        [SerializeField] private Transform functionRoot;
        [SerializeField] private SimpleContentUI sourcesIconPrefab;
        /// <summary>
        /// FMOD event paths played one-shot when research starts and when it is paused.
        /// </summary>
        [FMODUnity.EventRef] public string Audio_Start;
        [FMODUnity.EventRef] public string Audio_Stop;
        [SerializeField] private TMP_Text researchTimeTxt;

        /// <summary>
        /// Created lazily on the first refresh that has attached sources, then reused across
        /// refreshes.
        /// </summary>
        private SimpleElementContainer<SimpleContentUI> sourcesIconContainer;
        /// <summary>
        /// Created lazily on the first refresh when a function root is assigned, from a prefab
        /// loaded by name, then reused.
        /// </summary>
        private SimpleElementContainer<TechnologyFunctionUIElement> technologyFunctionContainer;

        /// <summary>
        /// The node last passed to SetData, read through the base class's GenericData; null until
        /// data is set.
        /// </summary>
        private Zennerix.School.Subject.TechnologyNode currentNode => GenericData;

        private void Awake()
        {
            // Both buttons are optional in the prefab; only those that are assigned get a click
            // handler.
            if (closeBtn != null)
            {
                closeBtn.onClick.AddListener(StopResearch);
            }

            if (researchBtn != null)
                researchBtn.onClick.AddListener(CheckToResearch);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Listeners are added on enable and removed on disable, so a hidden block receives no
            // events; OnDisable removes them in reverse order.
            this.Register<TechnologyLogicEvent,ResearchStateChangedEA>(TechnologyLogicEvent.OnResearchStateChanged,OnResearchStateChanged);
            this.Register<TechnologyLogicEvent,ResearchProgressChangedEA>(TechnologyLogicEvent.OnResearchProgressChanged,OnResearchProgressChanged);
            SchoolModule.Instance.OnCurrencyChange += OnCurrencyChange;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SchoolModule.Instance.OnCurrencyChange -= OnCurrencyChange;
            this.Unregister<TechnologyLogicEvent, ResearchProgressChangedEA>(TechnologyLogicEvent.OnResearchProgressChanged, OnResearchProgressChanged);
            this.Unregister<TechnologyLogicEvent, ResearchStateChangedEA>(TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
        }

        private void OnCurrencyChange()
        {
            // Unity's overloaded bool check returns early when this component has been destroyed
            // but the currency event still reaches it.
            if (!this)
            {
                return;
            }

            if (currentNode == null)
            {
                return;
            }

            // Only nodes that cost currency are re-set on a currency change; nodes without
            // currency costs skip the refresh.
            if (currentNode.NeedCurrencies.IsNullOrEmpty())
            {
                return;
            }

            SetData(currentNode);
        }

        /// <summary>
        /// Builds a dotted key from the graph id and node id, so graph 3, node 12 gives
        /// "Technology.3.12"; null data defers to the base implementation.
        /// </summary>
        protected override bool TryGetRedPoint(Zennerix.School.Subject.TechnologyNode data, out string nodeFullName)
        {
            if (data == null)
            {
                return base.TryGetRedPoint(data, out nodeFullName);
            }
            nodeFullName = $"Technology.{(GenericData.graph as Zennerix.School.Subject.TechnologyGraph).Id.ToString()}.{GenericData.Id}";
            return true;
        }

        /// <summary>
        /// Exposes this block's GameObject under an alias made from the node id, so node 12 gives
        /// "TechnologyNode_12"; null data falls back to the base class.
        /// </summary>
        protected override bool TryGetAlias(Zennerix.School.Subject.TechnologyNode data, out string alias, out GameObject go)
        {
            if (data == null)
            {
                return base.TryGetAlias(data, out alias, out go);
            }
            
            go = this.gameObject;
            alias = $"TechnologyNode_{data.Id}";
            return true;
        }

        /// <summary>
        /// Patches only the bar and the progress text instead of running a full SetData, and
        /// ignores events for other nodes.
        /// </summary>
        private void OnResearchProgressChanged(ResearchProgressChangedEA args)
        {
            if (currentNode != null && args.Id == currentNode.Id)
            {
                progress.fillAmount = args.Progress;

                // Without module info for the node, the bar is updated but the text keeps its
                // previous value.
                if (!TechnologyModule.Instance.TryGetTechnologyItemInfo(args.Id, out var iinfo))
                {
                    return;
                }

                var daysLeft = TechnologyModule.Instance.CalculateDaysLeft(iinfo);
                
                // Text rule: more than 0.1 days shows the remaining time with one optional
                // decimal, so 2.34 reads "2.3". Above 0 up to 0.1 reads as about to finish. At 0
                // or below, the text says there are no researchers when the total research point
                // is 0 or less, and otherwise that research capacity is too low.
                if (daysLeft > 0f)
                {
                    if (daysLeft > 0.1f)
                    {
                        progress_txt.text =
                            $"<size=14>{I18nMgr.GetText("研究剩余时间", "剩余")}</size> {daysLeft:0.#}<size=14> {I18nMgr.GetText("天")}</size>";
                    }
                    else
                    {
                        progress_txt.text = $"{I18nMgr.GetText("研究即将完成","即将完成")}";
                    }
                }
                else
                {
                    if (TechnologyModule.Instance.TotalResearchPoint <= 0f)
                    {
                        progress_txt.text = $"{I18nMgr.GetText("无研究员")}";
                    }
                    else
                    {
                        progress_txt.text = $"{I18nMgr.GetText("研究能力过低")}";
                    }
                }
            }
        }

        private void OnResearchStateChanged(ResearchStateChangedEA args)
        {
            if (currentNode != null && args.Id == currentNode.Id)
            {
                this.SetData(currentNode);
            }
        }

        /// <summary>
        /// Decides what a click on the research button does, based on the node's unlock state in
        /// the module.
        /// </summary>
        private void CheckToResearch()
        {
            var info = TechnologyModule.Instance.GetTechnologyItemInfo(currentNode.Id);
            switch (info.UnlockState)
            {
                case TechnologyItemUnlockState.FrontLock:
                    UIManager.Instance.ShowTips( I18nMgr.GetText("需要前置研究项", "需要完成前置研究项"));
                    break;
                case TechnologyItemUnlockState.StageLock:
                    UIManager.Instance.ShowTips( I18nMgr.GetText("需要阶段研究项", "需要完成阶段研究项"));
                    break;
                case TechnologyItemUnlockState.NotPurchased:
                    // Currency is checked before the confirmation box, so the box only appears
                    // when the purchase can be paid for.
                    if (!SchoolModule.Instance.HasCurrency(currentNode.NeedCurrencies))
                    {
                        UIManager.Instance.ShowTips($"{I18nMgr.GetText("贡献度不够")}");
                        return;
                    }
                    CommonMessageBox.NewBox($"{I18nMgr.GetText("解锁科技")}", $"{I18nMgr.GetText("确定要花贡献度解锁科技吗？")}", "",
                        new[]
                        {
                            CommonButton.NewConfirmConfig(delegate
                            {
                                // After buying, SetData redraws the block with the new unlock
                                // state; the purchase itself does not start research.
                                TechnologyModule.Instance.BuyUnlockTechnology(currentNode.Id);
                                this.SetData(currentNode);
                            }),
                            CommonButton.NewCancelConfig()
                        });
                    break;
                // Unlocked and any state not listed above start research directly.
                case TechnologyItemUnlockState.Unlocked:
                default:
                    StartResearch();
                    break;
            }
        }

        /// <summary>
        /// The feedback (tip, sound, and the tween played forward) comes before the module call
        /// that starts research for this node.
        /// </summary>
        private void StartResearch()
        {
            UIManager.Instance.ShowTips( I18nMgr.GetText("开始研究"));
            AudioManager.Instance.PlayOneShot(Audio_Start);
            tween.SetForwardDirectionAndEnabled();
            TechnologyModule.Instance.StartResearchTechnology(currentNode.Id);
        }

        /// <summary>
        /// Pauses research in the module first, then shows the tip and plays the stop sound.
        /// </summary>
        private void StopResearch()
        {
            TechnologyModule.Instance.StopResearchTechnology(currentNode.Id);
            UIManager.Instance.ShowTips( I18nMgr.GetText("研究暂停"));
            AudioManager.Instance.PlayOneShot(Audio_Stop);
        }

        /// <summary>
        /// Rebuilds every visual part from the module's current state; null data leaves the block
        /// untouched.
        /// </summary>
        protected override void RefreshUI(Zennerix.School.Subject.TechnologyNode data)
        {
            if (data == null)
            {
                return;
            }

            var node = (data);
            TecName.text = node.GetName();
            icon.sprite = TechnologyModule.GetIcon(data);
            if (TechnologyModule.Instance.TryGetTechnologyItemInfo(data.Id, out var iinfo))
            {
                // The total-time label is hidden once research is finished. Otherwise it shows
                // CalculateDaysLeftAll, never below 0.1, so 0.03 reads "0.1 days". A negative
                // value reports either no researchers or too little research capacity.
                if (iinfo.ResearchState == TechnologyItemResearchState.Finish)
                {
                    researchTimeTxt.gameObject.SetActive(false);
                }
                else
                {
                    researchTimeTxt.gameObject.SetActive(true);
                    var daysLeft = TechnologyModule.Instance.CalculateDaysLeftAll(iinfo);

                    if (daysLeft >= 0f)
                    {
                        researchTimeTxt.text = $"{Mathf.Max(daysLeft, 0.1f):0.#} {I18nMgr.GetText("天")}";
                    }
                    else
                    {
                        if (TechnologyModule.Instance.TotalResearchPoint <= 0f)
                        {
                            researchTimeTxt.text = $"{I18nMgr.GetText("无研究员")}";
                        }
                        else
                        {
                            researchTimeTxt.text = $"{I18nMgr.GetText("研究能力过低")}";
                        }
                    }
                }
            }

            var progressValue = TechnologyModule.Instance.GetResearchProgress(node);
            // Unity's bool check on the Image skips the bar and its text when no progress image is
            // assigned.
            if (progress)
            {
                progress.fillAmount = progressValue;

                // Same text rule as OnResearchProgressChanged, except that exactly 0 days counts
                // here as about to finish rather than as the no-researcher or low-capacity case.
                var daysLeft = TechnologyModule.Instance.CalculateDaysLeft(iinfo);
                if (daysLeft >= 0f)
                {
                    if (daysLeft > 0.1f)
                    {
                        progress_txt.text =
                            $"<size=14>{I18nMgr.GetText("研究剩余时间", "剩余")}</size> {daysLeft:0.#}<size=14> {I18nMgr.GetText("天")}</size>";
                    }
                    else
                    {
                        progress_txt.text = $"{I18nMgr.GetText("研究即将完成","即将完成")}";
                    }
                }
                else
                {
                    if (TechnologyModule.Instance.TotalResearchPoint <= 0f)
                    {
                        progress_txt.text = $"{I18nMgr.GetText("无研究员")}";
                    }
                    else
                    {
                        progress_txt.text = $"{I18nMgr.GetText("研究能力过低")}";
                    }
                }
            }

            var isResearching = TechnologyModule.Instance.CheckIsResearching(node);
            var isUnlocked = TechnologyModule.Instance.IsUnlocked(node);
            var researched = TechnologyModule.Instance.CheckIsResearched(node);

            // The lock shows until the node is unlocked and the finished tag once it is
            // researched; the progress group and in-research mark show only while research is
            // running.
            Lock.SetActive(!isUnlocked);
            isUnlockTag.SetActive(researched);
            if (ProgressGroup)
            {
                ProgressGroup.gameObject.SetActive(isResearching);
            }

            inResearchMark.SetActive(isResearching);
            // The button stays clickable for locked and unpurchased nodes, so CheckToResearch can
            // explain the lock or offer the purchase; it is disabled while researching or once
            // research is done.
            researchBtn.interactable = !isResearching && !researched;

            if (sourcesIconRoot != null)
            {
                var sourcesData = node.AttachContent;
                if (sourcesData != null && sourcesData.Count > 0)
                {
                    if (sourcesIconContainer == null)
                    {
                        sourcesIconContainer = new SimpleElementContainer<SimpleContentUI>(sourcesIconPrefab, sourcesIconRoot);
                    }

                    // One element is taken from the scope per non-null source; the scope is
                    // disposed when this block ends.
                    using var se = sourcesIconContainer.InitVisibleElementByScope();

                    foreach (var dataItem in sourcesData)
                    {
                        var source = dataItem.Item1;
                        // Entries with a null source take no element, so fewer icons can be shown
                        // than there are entries.
                        if (source == null)
                        {
                            continue;
                        }

                        var ui = se.TakeOne();
                        ui.Icon.sprite = source.GetIcon;
                        ui.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // With no sources, any icons shown earlier are hidden; the container is still
                    // null if none were ever shown.
                    sourcesIconContainer?.HideAll();
                }
            }

            if (blockTypeBG)
            {
                // If the node unlocks organizations, the organization colour applies only when one
                // of those ids has a template, and otherwise the furniture colour is used.
                // Building styles are checked only when the organization list is null or empty.
                // For example, organization ids [5] with no template and a non-empty
                // building-style list still give the furniture colour.
                bool find = false;
                var ids1 = node.unlockContent.UnlockOrganizationIds;
                if (ids1 != null && ids1.Length > 0)
                {
                    for (int i = 0; i < ids1.Length; i++)
                    {
                        if (OrganizationModule.Instance.HasOrganizationTemplate(ids1[i]))
                        {
                            blockTypeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_organization;
                            find = true;
                            break;
                        }
                    }
                }
                else
                {
                    var ids2 = node.unlockContent.UnlockBuildingStyle;
                    if (ids2 != null && ids2.Length > 0)
                    {
                        blockTypeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_buildingStyle;
                        find = true;
                    }
                }

                if (!find)
                {
                    blockTypeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_furniture;
                }
            }

            if (functionRoot)
            {
                // The container is created on the first refresh even when the node has no
                // functions.
                if (technologyFunctionContainer == null)
                {
                    technologyFunctionContainer = new SimpleElementContainer<TechnologyFunctionUIElement>(
                        GameAssetManager.Instance.GetPrefab<TechnologyFunctionUIElement>("TechnologyFunctionUIElement"),
                        functionRoot);
                }

                // Function icons are filled and shown only while the node is not being researched;
                // during research the whole function root is hidden.
                if (!isResearching)
                {
                    var functionDatas = data.functions;
                    if (functionDatas != null && functionDatas.Length > 0)
                    {
                        using var se = technologyFunctionContainer.InitVisibleElementByScope();
                        foreach (var technologyFunction in functionDatas)
                        {
                            var ui = se.TakeOne();
                            ui.SetData(technologyFunction);
                        }
                    }
                    else
                    {
                        technologyFunctionContainer?.HideAll();
                    }

                    functionRoot.gameObject.SetActive(true);
                }
                else
                {
                    if (functionRoot.gameObject.activeSelf)
                    {
                        functionRoot.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Set by TechnologyGraphUI to the graph's stage flag before each element refresh.
        /// </summary>
        public bool UseDefaultIcon { get; set; }
        public override object GetDataObject()
        {
            return currentNode;
        }

        /// <summary>
        /// Turns on the base class's hover tips, whose content comes from GetTipsData.
        /// </summary>
        protected override bool Tipsable => true;

        protected override GameObject GetTipsData()
        {
            if (currentNode != null)
            {
                // A TechBlockTips instance on the middle UI layer is filled with this node;
                // without a node, a plain text tip saying unassigned is returned.
                var tips = ObjectTable.GetUIDataInstanceComponment<TechBlockTips>("TechBlockTips", UILayer.MiddleUI);
                tips.SetData(currentNode);
                return tips.gameObject;
            }

            return TipsUtility.GetTextTips($"{I18nMgr.GetText("未分配")}");
        }
    }
}
