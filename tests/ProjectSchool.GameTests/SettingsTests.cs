/*
 * Scenarios here drive the game's own UI to check that choices made in the settings window and on
 * the school page take effect and persist: volume, VSync, UI scale, key bindings, language and
 * school song. Each test gets a fresh data folder from GameProcess.NewDataFolder and passes it to
 * every GameProcess.Run it makes, in order, so a later run only passes if an earlier run's choices
 * were stored in that folder. The scenarios click UI elements by transform path through Play, or
 * through OnPointerClick on CButton and TabTitle. They advance frames after each step so panels
 * can react, then assert on displayed texts, settings objects and game modules.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FrameworkNs;
using MissionSystem;
using FrameworkNs.UINs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.ClubNs.MusicClubNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.InputNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Zennerix;

namespace ProjectSchool.GameTests
{
    /// <summary>
    /// Most tests pair a scenario that changes something with a later one that checks it survived;
    /// the helpers at the end open the settings window from the main menu and switch its tabs.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void VolumeVSyncAndUIScaleAppliedInTheSettingsWindowAreKeptAfterARestartAndShownFromThePauseMenu()
        {
            var data = GameProcess.NewDataFolder();
            // The order matters: ChangeVolumeAndVSync must confirm its choices before
            // VolumeAndVSyncKept reads them back from the same folder.
            GameProcess.Run(typeof(SettingsTests), nameof(ChangeVolumeAndVSync), data);
            GameProcess.Run(typeof(SettingsTests), nameof(VolumeAndVSyncKept), data);
        }

        static void ChangeVolumeAndVSync()
        {
            var window = OpenSettingsFromTheMainMenu();
            SelectTab(window, "Audio");
            // The slider value is set directly rather than dragged; the assertion after Confirm
            // shows the window still picks it up.
            window.Find("Pages/Audio/GlobalVolume/Slider").GetComponent<Slider>().value = 0.3f;
            SelectTab(window, "Graphic");
            // In this window, Left on the VSync switch is the choice that makes
            // QualitySettings.vSyncCount 0.
            Play.Click(window, "Pages/Graphic/VSync/Switch/Left");
            SelectTab(window, "Game");
            // The runs below show how the scale switch steps: from 大 (1664x936), two Left clicks
            // reach 2560x1440, and one Right from there gives 1920x1080.
            Play.Click(window, "Pages/Game/UIScale/Switch/Right");
            Assert.Equal("大", window.Find("Pages/Game/UIScale/Switch/Text").GetComponent<TextMeshProUGUI>().text);
            // No frame is advanced before the asserts, so Confirm must apply the settings within
            // the click itself.
            Play.Click(window, "Confirm");
            Assert.Equal(0.3f, Settings.AudioSettings.MainVolume.RawValue);
            Assert.Equal(0, QualitySettings.vSyncCount);
            // 大 lays the UI out for a smaller screen, so it shows larger; the main menu has the static root alone
            Assert.Equal(new Vector2(1664, 936), UIManager.Instance.StaticUIRoot.GetComponent<CanvasScaler>().referenceResolution);
        }

        // In a game both roots' canvases follow the setting
        static void AssertUIRootsReferenceResolution(Vector2 resolution)
        {
            Assert.Equal(resolution, UIManager.Instance.StaticUIRoot.GetComponent<CanvasScaler>().referenceResolution);
            Assert.Equal(resolution, UIManager.Instance.DynamicUIRoot.GetComponent<CanvasScaler>().referenceResolution);
        }

        // After the restart, in a game: Escape opens the pause menu, and its Setting button the settings window.
        static void VolumeAndVSyncKept()
        {
            // A game is started first so the dynamic UI root exists next to the static one.
            Play.NewGame();
            // The key press needs one frame before the pause panel can be found.
            Keyboard.current.Press(Key.Escape);
            Play.Frames(1);
            Play.Click(Object.FindObjectOfType<PauseUIPanel>().transform, "Setting");
            Play.Frames(1);
            var window = Object.FindObjectOfType<SettingWindow>().transform;
            Assert.Equal(0.3f, Settings.AudioSettings.MainVolume.RawValue);
            Assert.Equal(0, QualitySettings.vSyncCount);
            // Checks the restored slider as well as the stored setting, so the window must be
            // filled from the saved value.
            Assert.Equal(0.3f, window.Find("Pages/Audio/GlobalVolume/Slider").GetComponent<Slider>().value);
            AssertUIRootsReferenceResolution(new Vector2(1664, 936));
            SelectTab(window, "Game");
            // Two Left clicks step the scale from 大 down to 2560x1440.
            Play.Click(window, "Pages/Game/UIScale/Switch/Left");
            Play.Click(window, "Pages/Game/UIScale/Switch/Left");
            Play.Click(window, "Confirm");
            AssertUIRootsReferenceResolution(new Vector2(2560, 1440));

            // Back in the main menu the game's dynamic root is destroyed: a scale changed there reaches the static root alone
            var gameScaler = UIManager.Instance.DynamicUIRoot.GetComponent<CanvasScaler>();
            // The scaler is captured before leaving the game so its fate can be checked
            // afterwards.
            Play.BackToMainMenu();
            // Unity's bool conversion is false for a destroyed component, so this asserts that the
            // game's dynamic root is gone.
            Assert.False(gameScaler);
            Play.Click(Object.FindObjectOfType<StartMainPanel>().transform, "MainMenu/Option");
            Play.Frames(1);
            window = Object.FindObjectOfType<SettingWindow>().transform;
            SelectTab(window, "Game");
            Play.Click(window, "Pages/Game/UIScale/Switch/Right");
            Play.Click(window, "Confirm");
            Assert.Equal(new Vector2(1920, 1080), UIManager.Instance.StaticUIRoot.GetComponent<CanvasScaler>().referenceResolution);
            // The destroyed scaler still reads the last value it held, which shows the main-menu
            // change never reached it.
            Assert.Equal(new Vector2(2560, 1440), gameScaler.referenceResolution);
        }

        [Fact]
        public void AKeyReboundInTheSettingsWindowRunsItsTimeSpeedInAGame()
        {
            // The same folder carries the new binding from the rebinding run into the game run.
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(SettingsTests), nameof(RebindTimeSpeed2ToT), data);
            GameProcess.Run(typeof(SettingsTests), nameof(PressTInAGame), data);
        }

        static void RebindTimeSpeed2ToT()
        {
            var window = OpenSettingsFromTheMainMenu();
            SelectTab(window, "Input");
            // Single throws when no row, or more than one, shows this name, so the label must be
            // unique on the keyboard page.
            var element = window.Find("Pages/Input/Keyboard/Groups").GetComponentsInChildren<InputBindElement>()
                .Single(e => e.transform.Find("Name").GetComponent<TMP_Text>().text == "二倍速");
            // a key first clicked on another action and then on this one goes to this one alone
            var other = window.Find("Pages/Input/Keyboard/Groups").GetComponentsInChildren<InputBindElement>()
                .Single(e => e.transform.Find("Name").GetComponent<TMP_Text>().text == "一倍速");
            // Listening starts on 一倍速 and then moves to 二倍速; the asserts below check that only the
            // second action gets the key.
            other.transform.Find("Key").GetComponent<CButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            element.transform.Find("Key").GetComponent<CButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            // The press and the release each get a frame so the input system can report them to
            // the listening row.
            Keyboard.current.Press(Key.T);
            Play.Frames(1);
            Keyboard.current.Release(Key.T);
            Play.Frames(1);
            Assert.Equal("t", element.transform.Find("Key/Text").GetComponent<TMP_Text>().text);
            // 一倍速 still shows its own key, so the earlier click did not capture T.
            Assert.Equal("1", other.transform.Find("Key/Text").GetComponent<TMP_Text>().text);
            // Confirm stores the binding; without it PressTInAGame would not see T.
            Play.Click(window, "Confirm");
        }

        static void PressTInAGame()
        {
            Play.NewGame();
            // Checked first so that the Equal below proves the T press caused the double speed.
            Assert.NotEqual(SimulationSpeedType.Double, Module<TimeModule>.Instance.SimulationSpeed.Type);
            Keyboard.current.Press(Key.T);
            Play.Frames(1);
            Assert.Equal(SimulationSpeedType.Double, Module<TimeModule>.Instance.SimulationSpeed.Type);
        }

        [Fact]
        public void TraditionalChineseChosenInTheSettingsWindowShowsTheGameInTraditionalChinese()
        {
            var data = GameProcess.NewDataFolder();
            // ChooseTraditionalChinese must confirm the language before TextsInTraditionalChinese
            // starts from the same folder.
            GameProcess.Run(typeof(SettingsTests), nameof(ChooseTraditionalChinese), data);
            GameProcess.Run(typeof(SettingsTests), nameof(TextsInTraditionalChinese), data);
        }

        static void ChooseTraditionalChinese()
        {
            var window = OpenSettingsFromTheMainMenu();
            // Checks the texts are still simplified before anything is chosen.
            Assert.Equal("显示模式", window.Find("Pages/Graphic/DisplayMode/Title").GetComponent<TMP_Text>().text);
            SelectTab(window, "Language");
            var language = window.Find("Pages/Language/Language/Switch/Text").GetComponent<TMP_Text>();
            // Clicks Left at most four times, stopping as soon as the switch shows 繁體中文; if that
            // is never reached, Confirm saves another language and the asserts after it fail.
            for (int i = 0; i < 4 && language.text != "繁體中文"; i++)
            {
                Play.Click(window, "Pages/Language/Language/Switch/Left");
            }
            // Moving the switch alone does not retranslate the main menu behind the window.
            Assert.Equal("新游戏", MainMenuLabel("NewGame"));
            Play.Click(window, "Confirm");
            // Confirm applies the language at once, with no frame in between.
            Assert.Equal("新遊戲", MainMenuLabel("NewGame"));
        }

        static void TextsInTraditionalChinese()
        {
            var window = OpenSettingsFromTheMainMenu();
            // After the restart the window opens in traditional characters from the start.
            Assert.Equal("顯示模式", window.Find("Pages/Graphic/DisplayMode/Title").GetComponent<TMP_Text>().text);
            Assert.Equal("退出遊戲", MainMenuLabel("Quit"));
        }

        /// <summary>
        /// Reads the label of a main menu button by its name under MainMenu.
        /// </summary>
        static string MainMenuLabel(string button) => Object.FindObjectOfType<StartMainPanel>().transform.Find("MainMenu/" + button + "/Text").GetComponent<TMP_Text>().text;

        [Fact]
        public void ASongChosenFromTheSchoolPageBecomesTheSchoolSongAndTheDefaultOnePlaysAtASpeech()
        {
            var data = GameProcess.NewDataFolder();
            // A song the player made in the music editor earlier.
            Directory.CreateDirectory(Path.Combine(data, "MusicScores"));
            // The seeded score's Id of 1 is the value SchoolSongMuv is expected to hold once this
            // song is applied.
            File.WriteAllText(Path.Combine(data, "MusicScores", "1.json"), "{\"Id\": 1, \"MusicName\": \"我们的校歌\", \"Type\": 0}");
            GameProcess.Run(typeof(SettingsTests), nameof(ChooseTheSchoolSong), data);
        }

        static void ChooseTheSchoolSong()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            // the HUD's school page: its music button waits for a music club
            Play.Click(hud.MainUIPanel.SchoolInfoPanel.transform, "Data");
            // Two frames let the data panel open after the click.
            Play.Frames(2);
            var music = hud.dataPanel.transform.Find("Pages/概览/Music");
            // The music button on the overview page stays disabled before a music club is built.
            Assert.False(music.GetComponent<CButton>().interactable);
            FoundMusicClub();
            // The page is opened again after founding the club, and the same button is then
            // enabled.
            Play.Click(hud.MainUIPanel.SchoolInfoPanel.transform, "Data");
            Play.Frames(2);
            Assert.True(music.GetComponent<CButton>().interactable);
            var window = OpenSchoolMusic(music);
            Assert.Equal("默认", window.Find("SchoolMusic/Select/Switch/Text").GetComponent<TMP_Text>().text);
            // The default school song can be heard.
            Assert.True(window.Find("SchoolMusic/Preview").GetComponent<Button>().interactable);
            // Previewing the default song must not change the selection shown by the switch.
            Play.Click(window, "SchoolMusic/Preview");
            // One Right step from 默认 reaches the song written to the data folder.
            Play.Click(window, "SchoolMusic/Select/Switch/Right");
            Assert.Equal("我们的校歌", window.Find("SchoolMusic/Select/Switch/Text").GetComponent<TMP_Text>().text);
            Play.Click(window, "Apply");
            Play.Frames(1);
            // Apply closes the panel after a frame.
            Assert.False(window.gameObject.activeInHierarchy);
            Assert.Equal(1L, Module<SchoolModule>.Instance.SchoolSongMuv.Value);

            // the player goes back to the default song, which plays when the students gather for a speech
            Play.Click(hud.MainUIPanel.SchoolInfoPanel.transform, "Data");
            Play.Frames(2);
            window = OpenSchoolMusic(music);
            Play.Click(window, "SchoolMusic/Select/Switch/Left");
            Assert.Equal("默认", window.Find("SchoolMusic/Select/Switch/Text").GetComponent<TMP_Text>().text);
            Play.Click(window, "Apply");
            Play.Frames(1);
            // Going back to 默认 stores 0 as the song id.
            Assert.Equal(0L, Module<SchoolModule>.Instance.SchoolSongMuv.Value);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(3, new Vector3Int(3, 0, 3), default, Vector3.one);
            // Five frames pass after the furniture is placed before the speech is started.
            Play.Frames(5);
            Module<SpeechModule>.Instance.StartSpeech();
            // the school module's song event (SchoolModule.PlaySchoolSong) has started
            var field = typeof(SchoolModule).GetField("schoolSongEventInstance", BindingFlags.NonPublic | BindingFlags.Instance);
            // A local function rereads the field on every call, so each check sees its current
            // value rather than an earlier copy.
            FMOD.Studio.EventInstance Song() => (FMOD.Studio.EventInstance)field.GetValue(Module<SchoolModule>.Instance);
            // Polls until the field holds a handle, with 300 as Play.Until's limit, and only then
            // asks for the playback state.
            Assert.True(Play.Until(() => Song().hasHandle(), 300));
            Song().getPlaybackState(out var state);
            Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, state);
        }

        /// <summary>
        /// Opens the school music panel from the page's button and checks it is the HUD's current
        /// state before returning its transform.
        /// </summary>
        static Transform OpenSchoolMusic(Transform button)
        {
            button.GetComponent<CButton>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(1);
            var window = Object.FindObjectOfType<SchoolMusicPanel>();
            Assert.Same(window, UI_Main.Instance.currentState);
            return window.transform;
        }

        // the music club's room with its desk, as the organization builder leaves it
        static void FoundMusicClub()
        {
            var organization = Play.BuildOrganization(9, 6, 2, 2, 2);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(6, 0, 2), default, Vector3.one);
            // Waits until the room is enabled, then checks that the club module reports a built
            // music club.
            Assert.True(Play.Until(() => organization.isEnable, 120));
            Assert.True(Module<ClubModule>.Instance.TryGetClub<MusicClub>(out var club) && club.IsBuild);
        }

        [Fact]
        public void TheNewGameWindowAndTheMissionWindowTurnTraditionalWithTheLanguage()
        {
            var data = GameProcess.NewDataFolder();
            // The language scenario is reused as the first run, so the second starts with
            // traditional Chinese already confirmed.
            GameProcess.Run(typeof(SettingsTests), nameof(ChooseTraditionalChinese), data);
            GameProcess.Run(typeof(SettingsTests), nameof(TutorialMissionInTraditional), data);
        }

        // Every character of the data's texts turns: the new game's map and start money, then the tutorial's mission.
        static void TutorialMissionInTraditional()
        {
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/NewGame");
            Play.Click(menu, "ModeMenu/Mode1");
            var settings = Object.FindObjectOfType<CreateGameSettingPanel>().transform;
            Assert.Equal("小鎮校區", settings.Find("FirstPage/mapSelect/Text").GetComponent<TMP_Text>().text);
            Play.Click(settings, "FirstPage/difficultySelect/Right");
            Assert.Equal("緊張", settings.Find("FirstPage/startCurrencySelect/Text").GetComponent<TMP_Text>().text);
            var loaded = false;
            // The handler is attached before Confirm so the end of loading is not missed; loaded
            // turns true when IsLoading goes false.
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            Play.Click(settings, "SecondRoot/Confirm");
            Assert.True(Play.Until(() => loaded));
            // Single requires exactly one shown block for mission 1001.
            var block = MissionWindow.Instance.MissionRoot.GetComponentsInChildren<MissionUIBlock>().Single(b => b.current.MissionId == 1001);
            Assert.Equal("教程：排課", block.missionTitle.text);
        }

        [Fact]
        public void ResetOnTheKeyPageBringsBackTheDefaultKeysAlsoAfterARestart()
        {
            var data = GameProcess.NewDataFolder();
            // The three runs chain: T is bound, then reset, then the default key is tried in a
            // game.
            GameProcess.Run(typeof(SettingsTests), nameof(RebindTimeSpeed2ToT), data);
            GameProcess.Run(typeof(SettingsTests), nameof(ResetTheKeys), data);
            GameProcess.Run(typeof(SettingsTests), nameof(DefaultKeyInAGame), data);
        }

        static void ResetTheKeys()
        {
            Play.Click(Play.StartToMainMenu(), "MainMenu/Option");
            Play.Frames(1);
            var window = Object.FindObjectOfType<SettingWindow>().transform;
            // Here the tab is switched through Play.ClickTab, followed by its own frame.
            Play.ClickTab(window, "Tabs/Input");
            Play.Frames(1);
            var element = window.Find("Pages/Input/Keyboard/Groups").GetComponentsInChildren<InputBindElement>()
                .Single(e => e.transform.Find("Name").GetComponent<TMP_Text>().text == "二倍速");
            // Shows the binding saved by the previous run before Reset is pressed.
            Assert.Equal("t", element.transform.Find("Key/Text").GetComponent<TMP_Text>().text);
            Play.Click(window, "Reset");
            // Reset updates both the row's text and the action's effective path without a Confirm,
            // and the next run depends on that being saved.
            Assert.Equal("2", element.transform.Find("Key/Text").GetComponent<TMP_Text>().text);
            Assert.Equal("<Keyboard>/digit2", Singleton<InputManager>.Instance.PlayerInputControl.StaticBind.TimeSpeed2.bindings[0].effectivePath);
        }

        static void DefaultKeyInAGame()
        {
            Play.NewGame();
            Keyboard.current.Press(Key.Digit2);
            Play.Frames(1);
            // Digit2 again sets double speed, so the reset binding was kept across the restart.
            Assert.Equal(SimulationSpeedType.Double, Module<TimeModule>.Instance.SimulationSpeed.Type);
        }

        /// <summary>
        /// A shortcut to the game settings held by GameSettingManager, read again on each access.
        /// </summary>
        static GameSettings Settings => Singleton<GameSettingManager>.Instance.GameSettings;

        /// <summary>
        /// Starts the game to its main menu, opens Option, and gives the window one frame to appear
        /// before finding it.
        /// </summary>
        static Transform OpenSettingsFromTheMainMenu()
        {
            Play.Click(Play.StartToMainMenu(), "MainMenu/Option");
            Play.Frames(1);
            return Object.FindObjectOfType<SettingWindow>().transform;
        }

        /// <summary>
        /// Clicks the tab's TabTitle directly and waits a frame so its page is shown before paths
        /// under Pages are searched.
        /// </summary>
        static void SelectTab(Transform window, string tab)
        {
            window.Find("Tabs/" + tab).GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(1);
        }
    }
}
