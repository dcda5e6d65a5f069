/*
 * Main dispatch panel for the big map. Awake registers the singleton and links each map to its tab
 * by index. It also builds one capacity icon per slot of the last configured task count, and one
 * headmaster block per dispatch school that has a friendly-school instance. Update shows free task
 * slots, marks icons as used, available or locked, and hides blocks for schools that are
 * unrecognized or destroyed. SetSelectTarget deselects the old site before selecting the new one
 * and syncs their toggles without firing events. While enabled, the panel holds the object
 * inspector's close lock.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.DispatchSystem
{
    public class UI_DispatchPanel : UIPanelBase
    {
        public static UI_DispatchPanel Instance { get; private set; }
        public BigMapSite currentSelect { get; private set; }

        /// <summary>
        /// The active map is the first one whose GameObject is active in the hierarchy, or null
        /// when none is.
        /// </summary>
        public DispatchMap currentMap => maps.FirstOrDefault(m => m.gameObject.activeInHierarchy);
        
        public DispatchMap[] maps;
        public TextMeshProUGUI taskCapacityText;
        public RectTransform taskCapacityContainer;
        public RectTransform headmasterRoot;
        [System.NonSerialized]
        public DispatchIconElement[] taskCapacityIcons;
        public Toggle ShowStudentScouresinvestorUI;

        private readonly Dictionary<FriendlySchoolInstance, MapHeadmasterElement> schoolBlockDict = new();

        private void Awake()
        {
            Instance = this;
            ShowStudentScouresinvestorUI.onValueChanged.AddListener(OnShowStudentScouresinvestor);

            var titles = GetComponent<TabControl>();
            // Maps and TabTitles are paired by index, so TabTitles needs at least as many entries
            // as maps.
            for (int i = 0; i < maps.Length; ++i)
            {
                maps[i].tab = titles.TabTitles[i];
            }


            maps[0].tab.SelectTab();
            
            Helpers.DestroyAllChild(taskCapacityContainer);

            // The last entry of maxTaskCount sets how many icons are built. Slots past the current
            // maxTaskCount show as locked in Update.
            int maxCapacity = Module<DispatchModule>.Instance.Config.maxTaskCount[^1];
            taskCapacityIcons = new DispatchIconElement[maxCapacity];
            for (int i = 0; i < maxCapacity; i++)
            {
                taskCapacityIcons[i] = ObjectTable.GetUIDataInstanceComponment<DispatchIconElement>("", UILayer.MiddleUI, taskCapacityContainer);
            }

            ShowStudentScouresinvestorUI.isOn = false;
            
            // 学校
            Helpers.DestroyAllChild(headmasterRoot);
            foreach (var school in Module<DispatchModule>.Instance.schoolDict.Keys)
            {
                if (Module<OtherForcesModule>.Instance.friendlySchoolDic.TryGetValue(school.Id, out var ins))
                {
                    var block = ObjectTable.GetUIDataInstanceComponment<MapHeadmasterElement>("", UILayer.MiddleUI, headmasterRoot);
                    block.SetData(ins);
                    schoolBlockDict[ins] = block;
                }
            }
        }

        private void OnShowStudentScouresinvestor(bool arg0)
        {
            Module<DispatchModule>.Instance.ShowStudentScouresinvestor = arg0;
            // Includes inactive children, so hidden elements also get the new state.
            var explans = transform.GetComponentsInChildren<IShowStudentScouresinvestor>(true);
            foreach (var exp in explans)
                exp.Explan(arg0);
        }

        /// <summary>
        /// Clears the selection only if the given site is the current one.
        /// </summary>
        public void Deselect(BigMapSite setTarget)
        {
            if (setTarget == currentSelect)
                SetSelectTarget(null);
        }

        public void SetSelectTarget(BigMapSite setTarget)
        {
            // Reselecting the same site does nothing, so OnSelect is not called twice.
            if (currentSelect == setTarget)
                return;

            var lastTarget = currentSelect;
            currentSelect = setTarget;

            if (lastTarget != null)
            {
                lastTarget.OnDeSelect();
                // Toggles are reset with SetIsOnWithoutNotify so their change listeners don't fire
                // back into selection.
                if (lastTarget.bubble)
                {
                    lastTarget.building.SetIsOnWithoutNotify(false);
                    lastTarget.bubble.SetIsOnWithoutNotify(false);
                }
            }

            if (currentSelect != null)
            {
                currentSelect.OnSelect();
                if (currentSelect.bubble)
                {
                    // Sites with a force set the building and bubble toggles from forceInspector
                    // and dispatchInspector; other sites turn both on.
                    if (currentSelect.force)
                    {
                        currentSelect.building.SetIsOnWithoutNotify(currentSelect.forceInspector);
                        currentSelect.bubble.SetIsOnWithoutNotify(currentSelect.dispatchInspector);
                    }
                    else
                    {
                        currentSelect.building.SetIsOnWithoutNotify(true);
                        currentSelect.bubble.SetIsOnWithoutNotify(true);
                    }
                }
            }
        }

        public override void OnPop()
        {
            SetSelectTarget(null);
            base.OnPop();
        }

        public override void OnPush()
        {
            base.OnPush();
            foreach (var t in maps)
                t.scaler.target.localScale = Vector3.one * t.scaler.range.x;
        }

        public override void OpenPanel()
        {
            base.OpenPanel();
            Singleton<RedPointManager>.Instance.ClearAllRedPoint("DispatchPanel.MapUnlock");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Lock and Unlock are paired on enable and disable and keyed by this panel.
            ObjectInspectorPanel.Instance.CloseLock.Lock(this);
        }

        protected override void OnDisable()
        {
            ObjectInspectorPanel.Instance.CloseLock.Unlock(this);
            base.OnDisable();
        }

        private void Update()
        {
            // Free slots are clamped at 0; for example, a cap of 3 with 2 tasks shows "1/3".
            int taskCount = Mathf.Max(Module<DispatchModule>.Instance.maxTaskCount - Module<DispatchModule>.Instance.taskDic.Count, 0);
            taskCapacityText.text = $"{taskCount}/{Module<DispatchModule>.Instance.maxTaskCount}";
            for (int i = 0; i < taskCapacityIcons.Length; i++)
            {
                var icon = taskCapacityIcons[i];
                icon.IsLocked.SetActive(i >= Module<DispatchModule>.Instance.maxTaskCount);
                // The first taskDic.Count icons are marked as out. Example with a cap of 3, 2
                // tasks and 5 icons: icons 0–1 are out, icon 2 is available, and icons 3–4 are
                // locked, with the unlock tooltip using i + 1.
                bool sentOut = i < Module<DispatchModule>.Instance.taskDic.Count;
                icon.icon.color = sentOut ? icon.SentOutColor : icon.normalColor;
                icon.Tips.OverrideTipsData = sentOut ? Framework.I18nMgr.GetText("正在外出中") : Framework.I18nMgr.GetText("可用");
                if (i >= Module<DispatchModule>.Instance.maxTaskCount)
                {
                    icon.Tips.OverrideTipsData = Framework.I18nMgr.GetFormartText(
                        "学园改革{0}解锁",
                        "学园改革{0}解锁",
                        i + 1);
                }
            }

            foreach (var (ins, block) in schoolBlockDict)
            {
                // Blocks reappear automatically once a school becomes recognized, and hide again
                // if it is destroyed.
                block.gameObject.SetActive(ins.recognized && !ins.isDestory);
            }
        }
    }
}
