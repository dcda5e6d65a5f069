/*
 * Login and registration UI for the anti-addiction account service, driving AntiAddictSystem and
 * turning its numeric error codes into localized messages. A waiting mask is shown while a login
 * or register request is pending and is hidden in the callback whatever the result. A successful
 * login starts a repeating timer whose ticks call Refresh, and a failed refresh stops the timer
 * and offers a way back to the main menu. OnEnable subscribes to logout and loading-state events
 * and OnDisable removes them; both events, and enabling itself, lead to UpdateModuleScene, which
 * decides what to show from the current module scene and login state.
 */
using FrameworkNs;
using ProjectSchoolNs.AntiAddictNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class AccountLoginPanel : UIPanelBase
    {
        /// <summary>
        /// Mask shown from the moment a request is sent until its callback runs.
        /// </summary>
        [SerializeField]
        GameObject watingMask;

        /// <summary>
        /// Login view; its two input fields are pre-filled from AntiAddictSystem on enable and
        /// after a successful registration.
        /// </summary>
        [SerializeField]
        GameObject loginPanel;
        [SerializeField]
        TMP_InputField loginAccount;
        [SerializeField]
        TMP_InputField loginPassword;
        [SerializeField]
        Button loginBtn;
        [SerializeField]
        Button toRegisterBtn;

        /// <summary>
        /// Registration view; its four fields are forwarded to Register in the order account,
        /// password, name, id.
        /// </summary>
        [SerializeField]
        GameObject registerPanel;
        [SerializeField]
        TMP_InputField registerAccount;
        [SerializeField]
        TMP_InputField registerPassword;
        [SerializeField]
        TMP_InputField registerName;
        [SerializeField]
        TMP_InputField registerId;
        [SerializeField]
        Button registerBtn;
        [SerializeField]
        Button toLoginBtn;

        /// <summary>
        /// Modal error view; its text is set before it is activated.
        /// </summary>
        [SerializeField]
        GameObject errorPanel;
        [SerializeField]
        TMP_Text errorText;
        [SerializeField]
        Button closeErrorBtn;

        /// <summary>
        /// Prompt shown when the game scene has no logged-in account or when a background refresh
        /// fails; its two buttons return to the main menu, one saving first.
        /// </summary>
        [SerializeField]
        GameObject backToMainMenu;
        [SerializeField]
        TMP_Text backMainMenuText;
        [SerializeField]
        Button saveAndBackBtn;
        [SerializeField]
        Button backBtn;

        /// <summary>
        /// Played forward only after a successful login for an account whose WeiChengNian flag is
        /// set.
        /// </summary>
        [SerializeField]
        UnityExtensions.Tween.TweenPlayer messageBox;

        /// <summary>
        /// Listeners are added once in Awake, not in OnEnable, so enabling the panel again does not
        /// add duplicate handlers.
        /// </summary>
        void Awake()
        {
            loginBtn.onClick.AddListener(OnClickLogin);
            toRegisterBtn.onClick.AddListener(ToRegisterPanel);
            registerBtn.onClick.AddListener(OnClickRegister);
            toLoginBtn.onClick.AddListener(ToLoginPanel);
            closeErrorBtn.onClick.AddListener(HideErrorPanel);
            saveAndBackBtn.onClick.AddListener(OnClickSaveAndBackToMainMenu);
            backBtn.onClick.AddListener(OnClickBackToMainMenu);
        }

        void ToRegisterPanel()
        {
            HideLoginPanel();
            ShowRegisterPanel();
        }

        void ToLoginPanel()
        {
            HideRegisterPanel();
            ShowLoginPanel();
        }

        /// <summary>
        /// UpdateModuleScene runs immediately so the panel matches the current scene without
        /// waiting for a loading event.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            // Init runs on every enable, before the saved account is read into its field; no password
            // is saved, so the password field is empty unless an older save still holds one.
            AntiAddictSystem.Instance.Init();
            // SetTextWithoutNotify fills the fields without raising their value-changed events.
            loginAccount.SetTextWithoutNotify(AntiAddictSystem.Instance.Account);
            loginPassword.SetTextWithoutNotify(AntiAddictSystem.Instance.Password);
            AntiAddictSystem.Instance.OnLogout += OnLogout;
            GameLoadingManager.Instance.OnLoadingStateChanged += OnLoadingStateChanged;
            UpdateModuleScene();
        }

        /// <summary>
        /// Stops the refresh timer before re-evaluating, so a logged-out session is no longer
        /// refreshed; the re-evaluation then shows the login panel or the back prompt if the system
        /// reports no login.
        /// </summary>
        private void OnLogout(bool issucceed, int errorcode)
        {
            StopUpdateStateTask();
            UpdateModuleScene();
        }

        /// <summary>
        /// Removes exactly the handlers added in OnEnable, so a disabled panel gets no callbacks
        /// and re-enabling does not subscribe twice.
        /// </summary>
        protected override void OnDisable()
        {
            AntiAddictSystem.Instance.OnLogout -= OnLogout;
            GameLoadingManager.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
            base.OnDisable();
        }

        /// <summary>
        /// Sends the raw field text with no local checks; malformed input is reported back by the
        /// service as code 10002.
        /// </summary>
        public void OnClickLogin()
        {
            string account = loginAccount.text;
            string password = loginPassword.text;

            ShowWaitingPanel();
            AntiAddictSystem.Instance.Login(account, password, OnLoginCallback);
        }

        /// <summary>
        /// Hides the mask first in both branches; on success the login panel closes and the refresh
        /// timer starts.
        /// </summary>
        private void OnLoginCallback(bool issucceed, int errorcode)
        {
            HideWaitingPanel();
            if (issucceed)
            {
                HideLoginPanel();
                StartUpdateStateTask();
                if (AntiAddictSystem.Instance.WeiChengNian)
                {
                    messageBox.SetForwardDirectionAndEnabled();
                }
            }
            else
            {
                // Codes -1, 10002, 10004, 10005 and 10006 each get their own message; any other
                // code falls through to the generic unknown-error text.
                string msg = "";
                switch (errorcode)
                {
                    case -1:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("网络错误。");
                        break;
                    case 10002:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("格式错误。");
                        break;
                    case 10004:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("账号错误。");
                        break;
                    case 10005:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("密码错误。");
                        break;
                    case 10006:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("您处于禁用时间段登陆，系统将强制下线休息，请合理安排游戏时间，注意休息。");
                        break;
                    default:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("未知错误。");
                        break;
                }
                ShowErrorPanel(msg);
            }
        }

        /// <summary>
        /// Like login, registration does no local validation; ID and name problems come back as
        /// codes 10007, 10012, 10013 or 10014.
        /// </summary>
        public void OnClickRegister()
        {
            string account = registerAccount.text;
            string password = registerPassword.text;
            string userName = registerName.text;
            string id = registerId.text;
            ShowWaitingPanel();
            AntiAddictSystem.Instance.Register(account, password, userName, id, OnRegisterCallback);
        }

        /// <summary>
        /// Success does not log in: it copies whatever Account and Password the system now holds
        /// into the login fields and switches back to the login view.
        /// </summary>
        private void OnRegisterCallback(bool issucceed, int errorcode)
        {
            HideWaitingPanel();
            if (issucceed)
            {
                HideRegisterPanel();
                loginAccount.SetTextWithoutNotify(AntiAddictSystem.Instance.Account);
                loginPassword.SetTextWithoutNotify(AntiAddictSystem.Instance.Password);
                ShowLoginPanel();
            }
            else
            {
                string msg = "";
                switch (errorcode)
                {
                    case -1:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("网络错误。");
                        break;
                    case 10001:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("账号已存在。");
                        break;
                    case 10002:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("格式错误。");
                        break;
                    case 10007:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("身份证格式错误。");
                        break;
                    case 10012:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("该身份证已绑定账号，无法重复使用。");
                        break;
                    case 10013:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("身份证和名字不匹配。");
                        break;
                    case 10014:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("身份证校验失败，请检查名字和身份证号是否输入正确。");
                        break;
                    default:
                        msg = FrameworkNs.Framework.I18nMgr.GetText("未知错误。");
                        break;
                }
                ShowErrorPanel(msg);
            }
        }

        /// <summary>
        /// Leaves the current game without saving.
        /// </summary>
        public void OnClickBackToMainMenu()
        {
            HideBackToMainMenuUI();
            GameManagerV2.Instance.MainMenu();
        }

        /// <summary>
        /// Saves a new archive before leaving; its name is the current archive's display name, the
        /// marker text, and the local time formatted yyyy-MM-dd-HHmmss, so repeated saves get
        /// distinct names.
        /// </summary>
        public void OnClickSaveAndBackToMainMenu()
        {
            HideBackToMainMenuUI();
            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            var time = System.DateTime.Now;
            GameManagerV2.Instance.SaveGameToNewArchive($"{archive.Info.DisplayName}-防沉迷-{time:yyyy-MM-dd-HHmmss}");
            
            GameManagerV2.Instance.MainMenu();
        }

        void ShowLoginPanel()
        {
            loginPanel.SetActive(true);
        }

        void HideLoginPanel()
        {
            loginPanel.SetActive(false);
        }

        void ShowRegisterPanel()
        {
            registerPanel.SetActive(true);
        }

        void HideRegisterPanel()
        {
            registerPanel.SetActive(false);
        }

        void ShowWaitingPanel()
        {
            watingMask.SetActive(true);
        }

        void HideWaitingPanel()
        {
            watingMask.SetActive(false);
        }

        void ShowErrorPanel(string errorMsg)
        {
            errorText.text = errorMsg;
            errorPanel.SetActive(true);
        }

        void HideErrorPanel()
        {
            errorPanel.SetActive(false);
        }

        /// <summary>
        /// Despite the parameter name, this also shows non-error prompts.
        /// </summary>
        void ShowBackToMainMenuUI(string errorMsg)
        {
            backMainMenuText.text = errorMsg;
            backToMainMenu.SetActive(true);
        }

        void HideBackToMainMenuUI()
        {
            backToMainMenu.SetActive(false);
        }

        /// <summary>
        /// Loading-start notifications are ignored; only the end of loading triggers a re-check,
        /// when the current module scene is settled.
        /// </summary>
        void OnLoadingStateChanged(object sender, GameLoadingEventArgs e)
        {
            if (e.IsLoading)
                return;

            UpdateModuleScene();
        }

        /// <summary>
        /// Checks IsLoading again because OnEnable and OnLogout call this directly, not only the
        /// loading event; scenes other than Game and MainMenu cause no change.
        /// </summary>
        void UpdateModuleScene()
        {
            if (GameLoadingManager.Instance.IsLoading)
                return;

            var curScene = GameLoadingManager.Instance.CurModuleScene;
            switch (curScene)
            {
                case (int)CustomModuleScene.Game:
                    EnterGameScene();
                    break;
                case (int)CustomModuleScene.MainMenu:
                    EnterMainScene();
                    break;
            }
        }

        /// <summary>
        /// A logged-in account that may play leaves the panels as they are.
        /// </summary>
        void EnterMainScene()
        {
            var instance = AntiAddictSystem.Instance;
            if (!instance.IsLogin)
            {
                ShowLoginPanel();
                return;
            }

            // Logged in but outside the permitted play time: the login view is shown together with
            // the forced-offline message.
            if (!instance.CouldPlay)
            {
                ShowLoginPanel();
                ShowErrorPanel(FrameworkNs.Framework.I18nMgr.GetText("您已处于禁用时间段，系统将强制下线休息，请合理安排游戏时间，注意休息。"));
                return;
            }
        }

        /// <summary>
        /// In the game scene the only action is the back prompt when no account is logged in.
        /// </summary>
        void EnterGameScene()
        {
            var instance = AntiAddictSystem.Instance;
            if (!instance.IsLogin)
            {
                ShowBackToMainMenuUI($"未登录。");
                return;
            }
        }

        /// <summary>
        /// Any previous timer is removed first, so repeated logins do not leave several refresh
        /// timers running.
        /// </summary>
        void StartUpdateStateTask()
        {

            TimerManager.Instance.RemoveTimer(timerId);

            // Timer registered with an interval of 60 and a repeat argument of -1; each tick calls
            // OnTimerCallback.
            var interval = 60;
            timerId = TimerManager.Instance.AddTimer(interval, -1, OnTimerCallback);
        }
        void StopUpdateStateTask()
        {
            TimerManager.Instance.RemoveTimer(timerId);
        }
        /// <summary>
        /// Handle of the current refresh timer, shared by StartUpdateStateTask and
        /// StopUpdateStateTask.
        /// </summary>
        int timerId;
        /// <summary>
        /// Each tick only asks for a refresh; the outcome is handled asynchronously in
        /// OnUpdateState.
        /// </summary>
        void OnTimerCallback(TimerEventArgs args)
        {
            AntiAddictSystem.Instance.Refresh(OnUpdateState);
        }

        private void OnUpdateState(bool issucceed, int errorcode)
        {
            if (issucceed)
                return;//计时器已经开起来了，如果刷新失败，停止计时器，显示出错UI，退出到主菜单

            // The timer is stopped before the prompt is shown, so later ticks cannot raise the
            // prompt again; code 10003 reports an expired token and 10006 the forbidden time
            // period.
            StopUpdateStateTask();
            string errorMsg = "";
            switch (errorcode)
            {
                case 10002:
                    errorMsg = FrameworkNs.Framework.I18nMgr.GetText("格式错误。");
                    break;
                case 10003:
                    errorMsg = FrameworkNs.Framework.I18nMgr.GetText("token过期。");
                    break;
                case 10006:
                    errorMsg = FrameworkNs.Framework.I18nMgr.GetText("您已处于禁用时间段登陆，系统将强制下线休息，请合理安排游戏时间，注意休息。");
                    break;
                default:
                    errorMsg = FrameworkNs.Framework.I18nMgr.GetText("未知错误。");
                    break;
            }
            ShowBackToMainMenuUI(errorMsg);
        }
    }
}
