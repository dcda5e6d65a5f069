/*
 * Exercises the main menu's side features: the credits roll, the DLC bar, the mod creator with
 * wall and character assets, workshop upload, a live-stream service fed with platform messages,
 * the F8 user report and the user agreement. Scenarios start from Play.StartToMainMenu and drive
 * panels by transform path through Click, Type and Text, with Click waiting two frames so each
 * panel updates before it is read. The DLC and mod test runs two scenarios in turn over one data
 * folder, so the mod saved by the first is loaded by the second. NewGameFrom and NewGameWalls
 * carry a scenario from the menu into a loaded school to check what mods and the live service
 * change in game.
 */
using System.Linq;
using System.IO;
using System.Reflection;
using AcFunDanmu;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.LiveNs.AcFunNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.UINs.ModNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class MainMenuExtrasTests
    {
        [Fact]
        public void CreditsOpenScrollToTheirEndAndCloseFromTheMainMenu() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(CreditsOpenAndClose));

        static void CreditsOpenAndClose()
        {
            var menu = Play.StartToMainMenu();
            // The Developer button opens the credits panel, which must hold the developer entry
            // under its content.
            Play.Click(menu, "MainMenu/Developer");
            Play.Frames(2);
            var credits = Object.FindObjectOfType<CreditsPanel>();
            Assert.True(credits.isOpen);
            Assert.NotNull(credits.transform.Find("Content/开发/Names/开发者"));
            // the credits scroll up until their end is in view, then stop
            var content = (RectTransform)credits.transform.Find("Content");
            var scroll = credits.GetComponent<UnityExtensions.Tween.TweenPlayer>();
            // The tween player scrolls the content and switches itself off when done; Play.Until
            // waits for that.
            Assert.True(Play.Until(() => !scroll.enabled));
            Assert.True(content.anchoredPosition.y > 0);
            // The content stops where its anchored y equals its height minus 540, e.g. a content
            // 2000 high halts at 1460.
            Assert.Equal(content.sizeDelta.y - 540, content.anchoredPosition.y);
            Play.Click(credits.transform, "Close");
            Play.Frames(2);
            // Unity's bool conversion makes a destroyed panel count as false, so the check passes
            // whether the credits were destroyed or only closed.
            Assert.False(credits && credits.isOpen);
        }

        [Fact]
        public void TheDlcListShowsNoneOwnedAndAModIsCreatedEditedGivenAWallDisabledAndEnabled()
        {
            // Both runs get the same fresh data folder, so the mod made and disabled in the first
            // still exists when the second starts.
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(MainMenuExtrasTests), nameof(DlcsAndADisabledModWithAWall), data);
            GameProcess.Run(typeof(MainMenuExtrasTests), nameof(TheModEnabled), data);
        }

        static void DlcsAndADisabledModWithAWall()
        {
            var menu = Play.StartToMainMenu();
            // Exactly one DLC element is listed, with its buy button shown and its owned marker
            // hidden.
            var dlc = Assert.Single(menu.Find("DLCBar").GetComponentsInChildren<DLCElementUI>()).transform;
            Assert.Equal("扩展包1", Text(dlc, "Name"));
            Assert.True(dlc.Find("Buy").gameObject.activeSelf);
            Assert.False(dlc.Find("AlreadyBuy").gameObject.activeSelf);

            var mods = OpenMods(menu);
            // CreateMod opens the edit panel; after the name and author are typed and confirmed,
            // the new mod's name appears in the detail view.
            Click(mods, "ModCreator/CreateMod");
            var edit = Object.FindObjectOfType<ModEditPanel>().transform;
            Type(edit, "Name/Input", "Red walls");
            Type(edit, "Author/Input", "Player");
            Click(edit, "Confirm");
            Assert.Equal("Red walls", Text(mods, "ModCreator/Detail/Name"));

            // Editing the same mod changes its version, which the detail view shows after confirm.
            Click(mods, "ModCreator/Detail/EditMod");
            edit = Object.FindObjectOfType<ModEditPanel>().transform;
            Type(edit, "Version/Input", "0.0.2");
            Click(edit, "Confirm");
            Assert.Equal("0.0.2", Text(mods, "ModCreator/Detail/Version"));

            Click(mods, "ModCreator/Detail/CreateAsset");
            var create = Object.FindObjectOfType<ModAssetCreatePanel>().transform;
            // The first entry under Types is clicked by its own name, which opens the wall asset
            // creator.
            Click(create, "Types/" + create.Find("Types").GetChild(0).name);
            var wall = Object.FindObjectOfType<WallModAssetCreatorPanel>().transform;
            Type(wall, "AssetName/Input", "Red wall");
            Type(wall, "WallName/Input", "Red wall");
            // the file dialog's pick
            var png = Path.Combine(Application.persistentDataPath, "red.png");
            // A blank 32 by 64 texture is encoded to PNG in the persistent data folder and passed
            // to the basic texture widget.
            File.WriteAllBytes(png, new Texture2D(32, 64).EncodeToPNG());
            wall.Find("BasicTexture").GetComponent<TextureSelectorWidget>().SetData(png, true);
            Click(wall, "Confirm");
            // Confirming the wall adds exactly one asset row to the mod's detail view.
            Assert.Single(mods.Find("ModCreator/Detail").GetComponentsInChildren<ModAssetElementUI>());

            var row = mods.Find("ModCreator/Mods").GetComponentInChildren<ModElementUI>().transform;
            // Disabling the mod swaps its row's button to Enable; with the mod off, a new game
            // offers no mod walls.
            Click(row, "Disable");
            Assert.True(row.Find("Enable").gameObject.activeSelf);
            Click(mods, "Close");
            Assert.Equal(0, NewGameWalls(menu));
        }

        static void TheModEnabled()
        {
            var menu = Play.StartToMainMenu();
            var mods = OpenMods(menu);
            // The mod from the first run is the only entry under the managed mods, so it was saved
            // to the shared data folder.
            Assert.Single(mods.Find("ModManage/Mods").GetComponentsInChildren<ModElementUI>());
            var row = mods.Find("ModCreator/Mods").GetComponentInChildren<ModElementUI>().transform;
            // Enabling it shows Disable, and a new game now offers exactly one mod wall, the one
            // made in the first run.
            Click(row, "Enable");
            Assert.True(row.Find("Disable").gameObject.activeSelf);
            Click(mods, "Close");
            Assert.Equal(1, NewGameWalls(menu));
        }

        [Fact]
        public void ACharacterAssetIsMadeInTheModEditorWithACertificatePicked() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(CharacterAssetWithACertificate));

        // The mod's create-asset button offers the character type; its editor makes a teacher whose certificate widget opens
        // the certificate picker, where a click selects the researcher certificate and the confirm hands it back.
        static void CharacterAssetWithACertificate()
        {
            var mods = OpenMods(Play.StartToMainMenu());
            Click(mods, "ModCreator/CreateMod");
            var edit = Object.FindObjectOfType<ModEditPanel>().transform;
            Type(edit, "Name/Input", "Teachers");
            Type(edit, "Author/Input", "Player");
            Click(edit, "Confirm");

            Click(mods, "ModCreator/Detail/CreateAsset");
            var create = Object.FindObjectOfType<ModAssetCreatePanel>().transform;
            // what the editor logs (its preview draws each frame) is kept to be checked
            var log = new StringWriter();
            var stderr = System.Console.Error;
            System.Console.SetError(log);
            // The second entry under Types is invoked through its button's onClick, which opens
            // the character asset creator.
            create.Find("Types").GetChild(1).GetComponent<SimpleContentUI>().Btn.onClick.Invoke();
            Play.Frames(2);
            var creator = Object.FindObjectOfType<CharacterModAssetCreatorPanel>().transform;
            Type(creator, "AssetName/Input", "Ms Lee");
            Type(creator, "Name/Input", "Ms Lee");
            // The job dropdown is set to index 1 before the certificates are edited; two frames
            // let the creator react to it.
            creator.Find("Basic/Job/Dropdown").GetComponent<TMP_Dropdown>().value = 1;
            Play.Frames(2);
            Click(creator, "Basic/Certificates/Edit");
            var picker = Object.FindObjectOfType<CertificateSelectPanel>().transform;
            // The picker's item with asset id 2311 is found with Single; the click on it marks it
            // selected and the count text reports one selection.
            var item = picker.Find("Certificates").GetComponentsInChildren<SelectCertificateItem>().Single(i => i.Asset.Id == 2311);
            Play.Click(item.transform, "");
            Assert.True(item.SelectGo.activeSelf);
            Assert.Contains(" 1 ", picker.Find("SelectCount").GetComponent<TMP_Text>().text);
            Click(picker, "Confirm");
            // Confirming hands back exactly one small certificate block with id 2311, whose tip
            // text is overridden with that certificate's name.
            var certificate = Assert.Single(creator.Find("Basic/Certificates/Items").GetComponentsInChildren<CertificateUIBlock_small>());
            Assert.Equal(2311, certificate.curData.Id);
            Assert.Equal(certificate.curData.GetCertificateName(), certificate.tips.OverrideTipsData);
            // Standard error is restored, and everything written since the type click is checked
            // for errors before the asset is saved.
            System.Console.SetError(stderr);
            GameProcess.AssertNoErrors(log.ToString());

            // the file dialog's pick for its icon, then the confirm saves the asset into the mod
            var png = Path.Combine(Application.persistentDataPath, "lee.png");
            // A blank 32 by 32 PNG serves as the asset icon; confirm then lists one asset whose
            // row shows the typed name.
            File.WriteAllBytes(png, new Texture2D(32, 32).EncodeToPNG());
            creator.Find("AssetIcon").GetComponent<TextureSelectorWidget>().SetData(png, true);
            Click(creator, "Confirm");
            Assert.Equal("Ms Lee", Text(Assert.Single(mods.Find("ModCreator/Detail").GetComponentsInChildren<ModAssetElementUI>()).transform, "Name"));
        }

        /// <summary>The mod walls that a new game's build mode offers (WallPartPage lists them).</summary>
        static int NewGameWalls(Transform menu)
        {
            // Counts the wall submodule's mod asset map once the new game has loaded: 0 after the
            // first run disables the mod, 1 after the second enables it.
            NewGameFrom(menu);
            return Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.WallSubModule.WallModAssetMap.Count;
        }

        [Fact]
        public void AModIsUploadedToTheWorkshopAndUpdated() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(Upload));

        static void Upload()
        {
            var mods = OpenMods(Play.StartToMainMenu());
            Click(mods, "ModCreator/CreateMod");
            var edit = Object.FindObjectOfType<ModEditPanel>().transform;
            Type(edit, "Name/Input", "Red walls");
            Type(edit, "Author/Input", "Player");
            Click(edit, "Confirm");

            Click(mods, "ModCreator/Detail/Upload");
            var upload = Object.FindObjectOfType<UploadModPanel>().transform;
            // Visibility index 3 comes back on the workshop item as unlisted, and the comment
            // becomes its first change note.
            upload.Find("Visible").GetComponent<TMP_Dropdown>().value = 3;
            upload.Find("Comment").GetComponent<TMP_InputField>().text = "First";
            Click(upload, "Upload");
            // The upload panel hides itself, and the workshop then holds a single item titled with
            // the mod's name, with metadata.json in its content folder.
            Assert.False(upload.gameObject.activeSelf);
            var item = Assert.Single(Steamworks.SteamUGC.Items.Values);
            Assert.Equal("Red walls", item.Title);
            Assert.Equal(Steamworks.ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityUnlisted, item.Visibility);
            Assert.True(File.Exists(Path.Combine(item.ContentFolder, "metadata.json")));
            // the mod now lists the workshop channel beside the local one; the success box is closed
            Assert.Equal(2, mods.Find("ModCreator/Detail/Channels").GetComponentsInChildren<ModChannelElementUI>().Length);
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke();

            Click(mods, "ModCreator/Detail/Upload");
            upload = Object.FindObjectOfType<UploadModPanel>().transform;
            upload.Find("Comment").GetComponent<TMP_InputField>().text = "Second";
            Click(upload, "Upload");
            // A second upload updates the same item instead of adding another, and its change
            // notes keep both comments in order.
            Assert.Same(item, Assert.Single(Steamworks.SteamUGC.Items.Values));
            Assert.Equal(new[] { "First", "Second" }, item.ChangeNotes);
        }

        [Fact]
        public void ALiveViewerJoinsTheSchoolVotesAndIsThankedForAGift() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(LiveViewerVoteAndGift));

        static void LiveViewerVoteAndGift()
        {
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/Option");
            Play.Frames(1);
            var window = Object.FindObjectOfType<SettingWindow>().transform;
            // The Other tab is switched on by a pointer click event sent straight to its tab
            // title.
            window.Find("Tabs/Other").GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(1);
            var service = window.Find("Pages/Other/LivePanel/Services").GetComponentInChildren<LiveServiceElement>().transform;
            // Code 7 is entered, and Connect must leave the live manager connected before the
            // settings are confirmed.
            EnterCode(service, "7");
            Click(service, "Connect");
            Assert.Equal(LiveServiceState.Connected, LiveManager.Instance.LiveServiceState);
            Click(window, "Confirm");
            NewGameFrom(menu);
            // With the service connected, the loaded school's HUD shows its live panel.
            Assert.True(UI_Main.Instance.transform.Find("LivePanel").gameObject.activeSelf);

            // the platform's messages: a viewer's join command, then a gift of 5000 (5 points)
            var client = (Client)typeof(LiveChannelAcFun).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LiveManager.Instance.ActiveLiveService.Channel);
            var viewer = new ZtLiveUserInfo { UserId = 7, Nickname = "Viewer" };
            Signal(client, "CommonActionSignalComment", new CommonActionSignalComment { Content = "加入", UserInfo = viewer }.ToByteArray());
            Play.Frames(2);
            var live = Module<LiveGamePlayModule>.Instance;
            // The join comment from user 7 creates a live user under the id string "7", whose
            // character takes the viewer's nickname.
            Assert.True(live.TryGetLiveUserByGuid("7", out var user));
            Assert.Equal("Viewer", user.CharacterEntity.Name);
            // a chat that is no command: the viewer's character says it in a balloon
            Signal(client, "CommonActionSignalComment", new CommonActionSignalComment { Content = "Hello", UserInfo = viewer }.ToByteArray());
            Play.Frames(2);
            // A chat that is not a command appears as a talk balloon on that viewer's character.
            Assert.Contains(Object.FindObjectsOfType<TalkBalloon>(), b => b.target == user.CharacterEntity && b.text.text == "Hello");
            Signal(client, "CommonActionSignalGift", new AcFunDanmu.Models.Client.CommonActionSignalGift { GiftId = 2, Count = 1, Combo = 1, Value = 5000, User = viewer }.ToByteArray());
            Play.Frames(2);
            // The gift raises the viewer's score to 5 and opens a soft message box with the
            // thank-you text.
            Assert.Equal(5ul, user.Score);
            Assert.Contains(Object.FindObjectsOfType<CommonSoftMessageBoxV2>(), box => box.InfoMessage.text.Contains("感谢Viewer送的1个鲜花"));

            // a vote (no panel of the game starts one: started as the streamer's tool would) counts the viewer's "1" and ends
            var vote = new LiveVoteData("Lunch", new[] { "Rice", "Noodles" }, 1f);
            // result starts at -1, which no option index can be, so an end event that never fires
            // is told apart from a real result.
            var result = -1;
            vote.OnVoteEnd += index => result = index;
            live.StartVote(vote);
            Signal(client, "CommonActionSignalComment", new CommonActionSignalComment { Content = "1", UserInfo = viewer }.ToByteArray());
            Play.Frames(2);
            // The chat "1" is counted at index 1, the second option, so Counts reads 0 and 1; the
            // vote then ends within 120 and reports index 1.
            Assert.Equal(new[] { 0, 1 }, vote.Counts);
            Assert.True(Play.Until(() => vote.State == LiveVoteState.End, 120));
            Assert.Equal(1, result);
        }

        /// <summary>The live service's code field selected, the code typed and entered.</summary>
        static void EnterCode(Transform service, string code)
        {
            var input = service.Find("Code/Input").GetComponent<TMP_InputField>();
            // Selecting first and submitting afterwards follows what typing into the field does,
            // so the submit handler sees the new code.
            input.OnSelect(new BaseEventData(EventSystem.current));
            input.text = code;
            input.OnSubmit(new BaseEventData(EventSystem.current));
        }

        static void Signal(Client client, string type, byte[] payload)
        {
            // Wraps one payload under its signal type name in an action signal and passes its
            // bytes to the client's Receive under the action signal's message name.
            var signal = new ZtLiveScActionSignal();
            signal.Item.Add(new ZtLiveScActionSignal.Types.Item { SingalType = type, Payload = { payload } });
            client.Receive("ZtLiveScActionSignal", signal.ToByteArray());
        }

        /// <summary>Main menu → New game → mode 1 → Confirm, then frames until the school has loaded.</summary>
        static void NewGameFrom(Transform menu)
        {
            var loaded = false;
            // The handler is attached before the clicks so the end of loading cannot be missed;
            // loaded follows every state change and is true once loading has stopped.
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            Play.Click(menu, "MainMenu/NewGame");
            Play.Click(menu, "ModeMenu/Mode1");
            Play.Click(Object.FindObjectOfType<CreateGameSettingPanel>().transform, "SecondRoot/Confirm");
            Assert.True(Play.Until(() => loaded));
        }

        [Fact]
        public void F8OpensTheUserReportAndItsSendFailsWithNoService() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(UserReport));

        static void UserReport()
        {
            Play.StartToMainMenu();
            // F8 is held for two frames before release, which opens the report form.
            UnityEngine.InputSystem.Keyboard.current.Press(UnityEngine.InputSystem.Key.F8);
            Play.Frames(2);
            UnityEngine.InputSystem.Keyboard.current.Release(UnityEngine.InputSystem.Key.F8);
            var report = Object.FindObjectOfType<UserReportingScript>();
            Assert.Equal(UserReportingState.ShowingForm, report.State);
            Assert.True(report.UserReportForm.enabled);
            report.SummaryInput.text = "Walls vanish";
            // With no reporting service the submit returns the script to idle, hides the form and
            // enables the error popup.
            Click(report.transform, "Form/Submit");
            Assert.Equal(UserReportingState.IDLE, report.State);
            Assert.False(report.UserReportForm.enabled);
            Assert.True(report.ErrorPopup.enabled);
        }

        [Fact]
        public void TheAgreementShowsItsTabsAndIsDeniedAndAgreedFromTheMainMenu() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(Agreement));

        static void Agreement()
        {
            var menu = Play.StartToMainMenu();
            var agreed = menu.Find("LeftBottom/Agreement/Agree").GetComponent<Toggle>();
            // The account entry starts hidden on the main menu.
            Assert.False(menu.Find("LeftTop/Account").gameObject.activeSelf);
            // the first run asks whether to help: "不必了" denies
            var box = Object.FindObjectOfType<CommonMessageBox>();
            // The first-run box's button is found by its label text and invoked; the box is
            // destroyed a frame later.
            System.Array.Find(box.ButtonRoot.GetComponentsInChildren<Button>(), b => b.GetComponentInChildren<TMP_Text>().text == "不必了").onClick.Invoke();
            Play.Frames(1);
            Assert.True(box == null);
            var agreement = Singleton<ProjectSchoolNs.UserAgreementNs.UserAgreementManager>.Instance;
            // After the denial, the manager counts as neither agreed nor in its first game.
            Assert.False(agreement.IsAgree || agreement.IsFirstGame);

            Click(menu, "LeftBottom/Agreement/Show");
            var panel = Object.FindObjectOfType<UserAgreementPanel>().transform;
            // its first tab shows the agreement, the second the privacy policy
            Assert.StartsWith("（用户协议正文", Text(panel, "Window/Pages/UserAgreement/Text"));
            Assert.False(panel.Find("Window/Pages/Privacy").gameObject.activeSelf);
            Play.ClickTab(panel, "Window/Tabs/Privacy");
            Assert.Equal("隐私政策", Text(panel, "Window/Tabs/Privacy/Text"));
            Assert.True(panel.Find("Window/Pages/Privacy").gameObject.activeSelf);
            Assert.False(panel.Find("Window/Pages/UserAgreement").gameObject.activeSelf);
            Assert.StartsWith("（隐私政策正文", Text(panel, "Window/Pages/Privacy/Text"));
            // Agree sets the manager's flag, turns the menu's agree toggle on and hides the panel.
            Click(panel, "Window/Agree");
            Assert.True(agreement.IsAgree && agreed.isOn);
            Assert.False(panel.gameObject.activeSelf);

            Click(menu, "LeftBottom/Agreement/Show");
            panel = Object.FindObjectOfType<UserAgreementPanel>().transform;
            // Deny clears both the flag and the toggle and stores the string False under
            // UserAgreement in PlayerPrefs.
            Click(panel, "Window/Deny");
            Assert.False(agreement.IsAgree || agreed.isOn);
            Assert.Equal("False", PlayerPrefs.GetString("UserAgreement"));
        }

        static Transform OpenMods(Transform menu)
        {
            // Opens the mod panel from the main menu and returns the ModAndEditorPanel's transform
            // after two frames.
            Play.Click(menu, "MainMenu/Mod");
            Play.Frames(2);
            return Object.FindObjectOfType<ModAndEditorPanel>().transform;
        }

        static void Click(Transform root, string path)
        {
            // Clicks, then waits two frames so the next Find sees the panels the click opened or
            // changed.
            Play.Click(root, path);
            Play.Frames(2);
        }

        /// <summary>
        /// Sets the input field's text directly, without the select and submit that EnterCode
        /// sends.
        /// </summary>
        static void Type(Transform root, string path, string text) => root.Find(path).GetComponent<TMP_InputField>().text = text;

        /// <summary>
        /// Reads the text of the TMP_Text found by path; a path that finds nothing makes the
        /// component lookup throw.
        /// </summary>
        static string Text(Transform root, string path) => root.Find(path).GetComponent<TMP_Text>().text;
    }
}
