/*
 * Main-menu panel that also registers itself as the current game state in Start. It toggles
 * between the main button list and a mode-choice submenu; either mode button pushes a
 * CreateGameSettingPanel from mapSelectPanelRef and gives it a mode string. Continue and Load are
 * shown only while archive info exists, and this is rechecked every frame in Update. The cancel
 * input closes the mode submenu only when no settings panel is open, and the IState callbacks do
 * nothing.
 */
using FMODUnity;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StartMainPanel : UIPanelBase, IGameState
    {
        [SerializeField]
        Transform leftTopRoot;
        [SerializeField]
        Transform leftBottomRoot;
        /// <summary>
        /// Each widget gets Init in Awake; Release is not called from this class.
        /// </summary>
        [SerializeField]
        StartPanelUIWidget[] startPanelUIWidgets;

        [SerializeField]
        GameObject mainMenuGo;
        [SerializeField]
        Button continueBtn;
        [SerializeField]
        Button newGameBtn;
        [SerializeField]
        Button loadGameBtn;
        [SerializeField]
        Button modBtn;
        [SerializeField]
        Button optionBtn;
        [SerializeField]
        Button developerBtn;
        [SerializeField]
        Button quitBtn;

        [SerializeField]
        GameObject modeMenuGo;
        [SerializeField]
        Button mode1Btn;
        [SerializeField]
        Button mode2Btn;
        [SerializeField]
        Button backBtn;

        [SerializeField]
        UIPanelReference mapSelectPanelRef;
        /// <summary>
        /// Most recently pushed settings panel, kept so OnCancel can tell whether it is still open.
        /// </summary>
        CreateGameSettingPanel createGameSettingPanel;

        /// <summary>
        /// Always true, so the state never blocks control.
        /// </summary>
        public bool CanControl => true;

        public string StateName => "StartMainPanel";

        protected override void Awake()
        {
            foreach (var child in startPanelUIWidgets)
            {
                child.Init();
            }

            continueBtn.onClick.AddListener(OnClickContinueBtn);
            newGameBtn.onClick.AddListener(OnClickNewGameBtn);
            loadGameBtn.onClick.AddListener(OnClickLoadGameBtn);
            modBtn.onClick.AddListener(OnClickModBtn);
            optionBtn.onClick.AddListener(OnClickOptionBtn);
            developerBtn.onClick.AddListener(OnClickDeveloperBtn);

            quitBtn.onClick.AddListener(OnClickQuitBtn);

            mode1Btn.onClick.AddListener(OnClickMode1);
            mode2Btn.onClick.AddListener(OnClickMode2);
            backBtn.onClick.AddListener(OnClickBack);
        }

        /// <summary>
        /// Sends a pointer-exit with null event data to the button's EventTrigger so its hover
        /// effect is cleared before the submenu hides, then swaps the menus back.
        /// </summary>
        void OnClickBack()
        {
            if(backBtn.TryGetComponent<UnityEngine.EventSystems.EventTrigger>(out var trigger))
            {
                trigger.OnPointerExit(null);
            }
            mainMenuGo.SetActive(true);
            modeMenuGo.SetActive(false);
        }

        /// <summary>
        /// Mode 1 and mode 2 differ only in the mode string passed to the pushed panel, which is
        /// parented under transform.root.
        /// </summary>
        void OnClickMode1()
        {
            createGameSettingPanel = UIManager.Instance.PushPanel<CreateGameSettingPanel>(new UIPanelContext<CreateGameSettingPanel>(mapSelectPanelRef.Panel, transform.root));
            createGameSettingPanel.SetMode("生涯模式");
        }

        void OnClickMode2()
        {
            createGameSettingPanel = UIManager.Instance.PushPanel<CreateGameSettingPanel>(new UIPanelContext<CreateGameSettingPanel>(mapSelectPanelRef.Panel, transform.root));
            createGameSettingPanel.SetMode("新沙盒模式");
        }

        /// <summary>
        /// Sets itself as currentState in GameStateModule once, in Start, after starting the
        /// main-menu music.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            BGMManager.Instance.PlayMainMenu();
            Module<GameStateModule>.Instance.gameState.currentState = this;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Paired with the removal in OnDisable so the handler is active only while the panel
            // is enabled.
            Module<InputModule>.Instance.OnCancel += OnCancel;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Module<InputModule>.Instance.OnCancel -= OnCancel;
        }

        /// <summary>
        /// Unity's overloaded bool test treats a destroyed panel as absent, so cancel closes the
        /// submenu when the settings panel was never opened, was destroyed, or is inactive.
        /// </summary>
        void OnCancel()
        {
            if (modeMenuGo.activeSelf)
                if(!createGameSettingPanel || !createGameSettingPanel.gameObject.activeSelf)
                    OnClickBack();
        }

        /// <summary>
        /// The non-short-circuit &amp; gives the same result as &amp;&amp; here; with CanGame
        /// returning true, New Game is always visible and Continue and Load follow HasArchiveInfo.
        /// </summary>
        void UpdateContinueBtnActive()
        {
            var canGame = CanGame();
            newGameBtn.gameObject.SetActive(canGame);
            continueBtn.gameObject.SetActive(FrameworkNs.Framework.ArchiveMgr.HasArchiveInfo & canGame);
            loadGameBtn.gameObject.SetActive(FrameworkNs.Framework.ArchiveMgr.HasArchiveInfo & canGame);
        }

        /// <summary>
        /// Polled every frame, so the buttons follow archive changes without any event.
        /// </summary>
        void Update()
        {
            UpdateContinueBtnActive();
        }

        void OnClickQuitBtn()
        {
            GameManagerV2.Instance.QuitGame();
        }

        void OnClickDeveloperBtn()
        {
            UIManager.Instance.PushPanel<CreditsPanel>(new UIPanelContext<CreditsPanel>(transform.root));
        }

        void OnClickOptionBtn()
        {
            UIManager.Instance.PushPanel<SettingWindow>(new UIPanelContext<SettingWindow>(transform.root));
        }

        void OnClickLoadGameBtn()
        {
            UIManager.Instance.PushPanel<ArchiveUIPanel>(new UIPanelContext<ArchiveUIPanel>("loadwindow", transform.root));
        }

        void OnClickModBtn()
        {
            UIManager.Instance.PushPanel<ModAndEditorPanel>(new UIPanelContext<ModAndEditorPanel>("ModAndEditorPanel", transform.root));
        }


        /// <summary>
        /// Same hover reset as OnClickBack, then the main list is replaced by the mode submenu.
        /// </summary>
        void OnClickNewGameBtn()
        {
            if (newGameBtn.TryGetComponent<UnityEngine.EventSystems.EventTrigger>(out var trigger))
            {
                trigger.OnPointerExit(null);
            }
            mainMenuGo.SetActive(false);
            modeMenuGo.SetActive(true);
        }

        void OnClickContinueBtn()
        {
            // Continues with a null argument.
            GameManagerV2.Instance.ContinueGame(null);
        }

        /// <summary>
        /// Always true, so it never hides any button.
        /// </summary>
        bool CanGame()
        {
            return true;
        }

        /// <summary>
        /// The IState hooks are empty; this state does no work on enter, exit or update.
        /// </summary>
        void UnityExtensions.IState.OnEnter()
        {
        }

        void UnityExtensions.IState.OnExit()
        {
        }

        void UnityExtensions.IState.OnUpdate(float deltaTime)
        {
        }
    }
}
