/*
 * Shows the technology currently being researched in a compact widget: its icon, a progress bar
 * and a remaining-time text, or an empty state with the two tweens reversed. While enabled it
 * listens to two technology events and to the research function's state callback. State changes
 * lead to UpdateResearchState, and progress changes lead to UpdateResearchProgress. Every
 * registration made in OnEnable is removed in OnDisable, and OnEnable also refreshes at once, so
 * changes missed while disabled are picked up. Clicking opens the technology panel only after the
 * research function is unlocked, and hovering returns either a technology tooltip or a text tip.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class CurrentResearchStateWidget : MonoBehaviour, I_Tipsable, IEventListener
    {
        [SerializeField] private Image researchIcon;
        /// <summary>
        /// The default and research tweens always run in opposite directions: forward for the
        /// research tween and back for the default tween while research is shown, and the reverse
        /// when nothing is being researched.
        /// </summary>
        [SerializeField] private TweenPlayer defaultTween;
        [SerializeField] private TweenPlayer researchTween;

        [SerializeField] private Slider progress;
        [SerializeField] private TMPro.TMP_Text progressTxt;
        [SerializeField] private GameObject progressGo;

        [SerializeField] private Button btn;
        [SerializeField] private GameObject emptyGo;

        public TweenPlayer ResearchTween => researchTween;

        private void Awake()
        {
            btn.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            // While the research function is locked, the click shows a localized tip and returns
            // without touching the UI state stack.
            if (!Module<TechnologyModule>.Instance.ResearchFunction.IsUnlock)
            {
                Singleton<UIManager>.Instance.ShowTips(FrameworkNs.Framework.I18nMgr.GetText("还未建造研究室"));
                return;
            }

            // Popping every state first leaves the technology panel as the only pushed state,
            // rather than stacking it on whatever panel was open.
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
        }

        private void OnEnable()
        {
            EventHelper.Register<TechnologyLogicEvent, ResearchStateChangedEA>(this, TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
            EventHelper.Register<TechnologyLogicEvent, ResearchProgressChangedEA>(this, TechnologyLogicEvent.OnResearchProgressChanged, OnResearchProgressChanged);

            // This is a plain C# event subscription, so it must be removed in OnDisable with the
            // same method; otherwise a disabled widget would keep receiving refreshes.
            Module<TechnologyModule>.Instance.ResearchFunction.OnStateChanged += OnResearchFunctionChanged;

            // Refreshing here makes the widget correct as soon as it appears, even if research
            // changed while it was disabled.
            UpdateResearchState();
        }

        private void OnDisable()
        {
            Module<TechnologyModule>.Instance.ResearchFunction.OnStateChanged -= OnResearchFunctionChanged;

            EventHelper.Unregister<TechnologyLogicEvent, ResearchStateChangedEA>(this, TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
            EventHelper.Unregister<TechnologyLogicEvent, ResearchProgressChangedEA>(this, TechnologyLogicEvent.OnResearchProgressChanged, OnResearchProgressChanged);
        }


        private void OnResearchStateChanged(ResearchStateChangedEA args)
        {
            UpdateResearchState();
        }

        /// <summary>
        /// The bool argument is ignored, so any state change of the research function triggers a
        /// full refresh.
        /// </summary>
        private void OnResearchFunctionChanged(bool obj)
        {
            UpdateResearchState();
        }

        private void OnResearchProgressChanged(ResearchProgressChangedEA args)
        {
            var id = args.Id;
            // Progress events for other technologies are dropped. Only the bar and text are
            // updated here, not the icon or tweens, and only when the current research can also be
            // looked up.
            if (id == Module<TechnologyModule>.Instance.CurrentResearchId)
            {
                if (Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var currentResearchTechnologyData))
                {
                    UpdateResearchProgress(currentResearchTechnologyData);
                }
            }
        }

        private void UpdateResearch(IReadOnlyTechnologyItemInfo technologyItemInfo)
        {
            researchIcon.sprite = TechnologyModule.GetIcon(technologyItemInfo.Data);
            progressGo.SetActive(true);
            // emptyGo is optional, and this check lets prefabs without an empty-state object still
            // work.
            if (emptyGo)
            {
                emptyGo.SetActive(false);
            }

            researchTween.SetForwardDirectionAndEnabled();
            defaultTween.SetBackDirectionAndEnabled();
        }

        private void ShowEmptyResearch()
        {
            researchTween.SetBackDirectionAndEnabled();
            defaultTween.SetForwardDirectionAndEnabled();
            progressGo.SetActive(false);
            if (emptyGo)
            {
                emptyGo.SetActive(true);
            }
        }

        private void UpdateResearchProgress(IReadOnlyTechnologyItemInfo technologyItemInfo)
        {
            // The technology's Progress is assigned to the slider without any scaling.
            progress.value = technologyItemInfo.Progress;
            var timeLeft = Module<TechnologyModule>.Instance.CalculateDaysLeft(technologyItemInfo);
            // A positive day count picks between a numeric estimate and a near-finished message.
            // Zero or less means no positive estimate, and the text then explains why: either no
            // research points at all, or points too low.
            if (timeLeft > 0)
            {
                if (timeLeft > 0.1f)
                {
                    // Format "0.#" keeps at most one decimal, so 2.46 days shows as 2.5 and 3.0 as
                    // 3. The size tags shrink only the words around the number to 14.
                    progressTxt.text = "<size=14>" + FrameworkNs.Framework.I18nMgr.GetText("研究剩余时间", "剩余") + "</size> " + timeLeft.ToString("0.#") +
                                          "<size=14> " + FrameworkNs.Framework.I18nMgr.GetText("天") + "</size>";
                }
                else
                {
                    progressTxt.text = FrameworkNs.Framework.I18nMgr.GetText("研究即将完成", "即将完成");
                }
            }
            else
            {
                if (Module<TechnologyModule>.Instance.TotalResearchPoint <= 0)
                {
                    progressTxt.text = FrameworkNs.Framework.I18nMgr.GetText("无研究员");
                }
                else
                {
                    progressTxt.text = FrameworkNs.Framework.I18nMgr.GetText("研究能力过低");
                }
            }
        }

        private void UpdateResearchState()
        {
            if (Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var currentResearchTechnologyData))
            {
                // The total research point is refreshed before UpdateResearchProgress, which reads
                // TotalResearchPoint to choose its message when no positive estimate exists.
                Module<TechnologyModule>.Instance.RefreshTotalResearchPoint();
                UpdateResearch(currentResearchTechnologyData);
                UpdateResearchProgress(currentResearchTechnologyData);
            }
            else
            {
                ShowEmptyResearch();
            }
        }

        /// <summary>
        /// When research is running, this returns a TechBlockTips instance on the MiddleUI layer
        /// filled with the technology's data. Otherwise it returns a text tip with a heading line
        /// and a coloured not-started line.
        /// </summary>
        public GameObject GetTipsData()
        {
            if (Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var currentResearchTechnologyData))
            {
                var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechBlockTips>("TechBlockTips", UILayer.MiddleUI);
                tips.SetData(currentResearchTechnologyData.Data);
                return tips.gameObject;
            }
            else
            {
                return TipsUtility.GetTextTips(FrameworkNs.Framework.I18nMgr.GetText("研究") + "\n<color=#A8661C>" + FrameworkNs.Framework.I18nMgr.GetText("当前未开始研究") + "</color>");
            }
        }
    }
}
