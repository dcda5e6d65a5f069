using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ProjectSchoolHost;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    // A game test's body runs in a process of its own, started as `dotnet ProjectSchool.GameTests.dll Type Method`:
    // the engine stand-in and the game keep global state. Bodies that share a data folder see each other's saves and
    // settings, as two runs of the program do.
    public static class GameProcess
    {
        public static void Run(Type type, string body, string dataFolder = null)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(GameProcess).Assembly.Location}\" {type.FullName} {body}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Environment = { ["PROJECTSCHOOL_DATA"] = dataFolder ?? NewDataFolder() },
            };
            using var game = Process.Start(start);
            var error = game.StandardError.ReadToEndAsync();
            var output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            Assert.True(game.ExitCode == 0, $"{body} failed:\n{error.Result}\n{Tail(output)}");
            AssertNoErrors(error.Result, body);
        }

        /// <summary>
        /// A job fails on an error or exception that the game logs while it plays (a test that keeps the game's error output
        /// itself checks what it kept here). A quake that comes during an exam waits for its end, and the exam logs the quake
        /// it holds back (ExaminationMiniGameModule's Interrupt): that is play.
        /// </summary>
        public static void AssertNoErrors(string log, string body = "")
        {
            var errors = log.Replace("[Error] 正在发生地震，无法进行建造相关的操作", "");
            Assert.False(errors.Contains("[Error]") || errors.Contains("[Exception]"), $"{body} logged errors:\n{log}");
        }

        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "ps-game-" + Guid.NewGuid().ToString("N"));

        static string Tail(string text) => text.Length > 20000 ? text.Substring(text.Length - 20000) : text;

        public static int Main(string[] args)
        {
            try
            {
                Type.GetType(args[0], true).GetMethod(args[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }
    }

    // What a player does in every job: start the program, play frames, start a new game from the main menu.
    public static class Play
    {
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Step(Program.FrameTime);
            }
        }

        public static bool Until(Func<bool> done, int maxFrames = 1200)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                EngineLoop.Step(Program.FrameTime);
            }
            return done();
        }

        public static Transform StartToMainMenu()
        {
            Program.Boot();
            Assert.True(Until(Program.MainMenuOpen));
            return UnityEngine.Object.FindObjectOfType<StartMainPanel>().transform;
        }

        public static void Click(Transform root, string path) => root.Find(path).GetComponent<Button>().onClick.Invoke();

        /// <summary>An organization built from its template on the rectangle of cells from (x, z), width by depth, as OrganizationBuilder does.</summary>
        public static ProjectSchoolNs.OrganizationalNs.Organization BuildOrganization(long templateId, int x, int z, int width, int depth)
        {
            var organizations = FrameworkNs.Module<ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance;
            var map = FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance;
            Assert.True(organizations.TryGetOrganizationTemplete(templateId, out ProjectSchoolNs.OrganizationalNs.Organization template));
            var facilityTemplate = template.BuildFacility.facility;
            var room = map.CreateNewRoomFromFacility(facilityTemplate);
            var cells = new System.Collections.Generic.List<Vector3Int>();
            for (int i = x; i < x + width; i++)
                for (int j = z; j < z + depth; j++)
                    cells.Add(new Vector3Int(i, 0, j));
            map.AddRoomPoints(room, cells);
            var organization = organizations.CreateOrganizationFromTemplate(template, map.FacilitySubModule.CreateNewFacility(room, facilityTemplate));
            organization.SetNewInstanceNumber();
            organization.SetParent(organizations.RootOrganization);
            return organization;
        }

        public static void ClickTab(Transform root, string path) => root.Find(path).GetComponent<FrameworkNs.UINs.TabTitle>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));

        /// <summary>The player pans the camera until the cursor is over the cell (on the ground for y 0, else on the floor in view).</summary>
        public static void PointAt(Vector3Int cell)
        {
            var input = FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapInputSubModule;
            var rig = FrameworkNs.Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Transform;
            for (int i = 0; i < 20; i++)
            {
                var aim = cell.y == 0 ? input.worldMousePositionGround : input.worldMousePosition;
                var delta = ProjectSchoolNs.WorldNs.TiledMapTransfrom.GridPosToworldPos(cell) - aim;
                if ((cell.y == 0 ? input.mouseGridPositionGround : input.mouseGridPosition) == cell && new Vector2(delta.x, delta.z).magnitude < 0.2f) return;
                rig.position += new Vector3(delta.x, 0, delta.z);
                Frames(30);
            }
        }

        /// <summary>The cancel key pressed and released.</summary>
        public static void PressCancel()
        {
            UnityEngine.InputSystem.Keyboard.current.Press(UnityEngine.InputSystem.Key.Escape);
            Frames(1);
            UnityEngine.InputSystem.Keyboard.current.Release(UnityEngine.InputSystem.Key.Escape);
            Frames(1);
        }

        /// <summary>A student of the local source, admitted as the recruit page admits one (CharacterTests.Recruit plays that page).</summary>
        public static Zennerix.CharacterSystem.CharacterEntity RecruitStudent()
        {
            var characters = FrameworkNs.Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance;
            return characters.StudentRecruitSubModule.RecruitStudent(characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, FrameworkNs.Module<StudentSourcesModule>.Instance.localStudentSource, false));
        }

        /// <summary>A click of the left mouse button where the cursor is.</summary>
        public static void LeftClick()
        {
            UnityEngine.InputSystem.Mouse.current.leftButton.Press();
            Frames(2);
            UnityEngine.InputSystem.Mouse.current.leftButton.Release();
            Frames(2);
        }

        /// <summary>The player pans the camera until the cursor is over the cell on the floor in view (a room's, a building's).</summary>
        public static void PointAtFloor(Vector3Int cell)
        {
            PointAt(cell);
            var map = FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance;
            var rig = FrameworkNs.Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Transform;
            for (int i = 0; i < 20; i++)
            {
                map.MapCollider.RaycastOctree(map.MapInputSubModule.mouseRay, 200f, MapLayer.Room | MapLayer.Facility | MapLayer.Building | MapLayer.Organization, false, out var hit, out _);
                var delta = ProjectSchoolNs.WorldNs.TiledMapTransfrom.GridPosToworldPos(cell) - hit;
                if (ProjectSchoolNs.WorldNs.TiledMapTransfrom.WorldPosToGridPosToVector3Int(hit) == cell && new Vector2(delta.x, delta.z).magnitude < 0.2f) return;
                rig.position += new Vector3(delta.x, 0, delta.z);
                Frames(30);
            }
        }

        /// <summary>Main menu → New game → mode 1 → Confirm, then frames until the school has loaded.</summary>
        public static void NewGame()
        {
            var menu = StartToMainMenu();
            Click(menu, "MainMenu/NewGame");
            Assert.True(menu.Find("ModeMenu").gameObject.activeSelf);
            var loaded = false;
            GameLoadingManager.Instance.OnLoadingStateChanged += (sender, args) => loaded = !args.IsLoading;
            Click(menu, "ModeMenu/Mode1");
            Click(UnityEngine.Object.FindObjectOfType<CreateGameSettingPanel>().transform, "SecondRoot/Confirm");
            Assert.True(Until(() => loaded));
        }

        /// <summary>The message box of that title once it shows; the player closes the other boxes that show before it.</summary>
        public static CommonMessageBox Box(string title)
        {
            CommonMessageBox box = null;
            Assert.True(Until(() => (box = ShownBox(title)) != null), string.Join(",", System.Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<CommonMessageBox>(), b => b.Title.text)));
            return box;
        }

        /// <summary>The shown message box of that title, or null while another is shown before it, which the player closes.</summary>
        public static CommonMessageBox ShownBox(string title)
        {
            // the soft boxes (no title, closed by their own timer) are not queued and hold no box back
            var shown = System.Array.FindAll(UnityEngine.Object.FindObjectsOfType<CommonMessageBox>(), b => !(b is CommonSoftMessageBoxV2));
            var box = System.Array.Find(shown, b => b.Title.text == title);
            if (box == null && shown.Length > 0) shown[0].CloseButton.onClick.Invoke();
            return box;
        }

        /// <summary>The build panel's furniture tab, the piece's cell, then a click on the ground cell; a right click leaves the tool.</summary>
        public static ProjectSchoolNs.WorldNs.FurnitureInstance BuildFurniture(long id, Vector3Int cell)
        {
            var hud = UI_Main.Instance;
            ClickTab(hud.MainButtonPanel.transform, "Build");
            Frames(2);
            ClickTab(hud.BuildPanel.transform, "Tabs/FurnitureTitle");
            Frames(2);
            FurnitureCell(hud.BuildPanel.transform.Find("Tabs/FurnitureBuildPanel"), id).GetComponent<Button>().onClick.Invoke();
            PointAt(cell);
            foreach (var button in new[] { UnityEngine.InputSystem.Mouse.current.leftButton, UnityEngine.InputSystem.Mouse.current.rightButton })
            {
                button.Press();
                Frames(2);
                button.Release();
                Frames(2);
            }
            var map = FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance;
            return map.MapFurnitureSubModule.GetFurnitureByInstanceId(map.GetBlock(cell).MainFurniture);
        }
    

        /// <summary>The furniture tab's cell of that furniture, the mouse wheel turned over the list until it is in view (null where the list has none).</summary>
        public static FurnitureUIWidget FurnitureCell(Transform tab, long id)
        {
            FurnitureUIWidget Cell() => System.Linq.Enumerable.SingleOrDefault(tab.GetComponentsInChildren<FurnitureUIWidget>(), w => w.GenericData.furniture?.Id == id);
            WheelUntil(tab, () => Cell());
            return Cell();
        }

        /// <summary>The mouse wheel turned down over the list under root, one step a frame, until shown holds (ten steps at most).</summary>
        public static void WheelUntil(Transform root, Func<bool> shown)
        {
            for (int i = 0; i < 10 && !shown(); i++)
            {
                root.GetComponentInChildren<FancyScrollView.Scroller>().OnScroll(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { scrollDelta = new Vector2(0, -1) });
                Frames(1);
            }
        }

        /// <summary>A teacher's raise (asked once a certificate lifts the pay she expects) approved, and its thanks closed, where shown.</summary>
        public static void ApproveARaise()
        {
            foreach (var (title, text) in new[] { ("加薪", "批准"), ("批准加薪", "确定") })
                System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.SelectMany(UnityEngine.Object.FindObjectsOfType<CommonMessageBox>(), b => b.Title.text == title ? b.ButtonRoot.GetComponentsInChildren<Button>() : new Button[0]),
                    b => b.GetComponentInChildren<TMPro.TMP_Text>().text == text)?.onClick.Invoke();
        }

        /// <summary>The clock at the HUD's fastest speed; the milestones that an ending stage reached shows and a stray cat's box (they hold the clock) are closed as the player does.</summary>
        public static void RunFastStep()
        {
            AnswerQuakeRating();
            DeclineStrayCat();
            if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones)
                Click(milestones.transform, "Close");
            if (FrameworkNs.Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SimulationSpeed.Type != ProjectSchoolNs.TimeNs.SimulationSpeedType.Quadruple)
                Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
        }

        /// <summary>The exam's start and end boxes confirmed and its result panel closed, as the player plays the exam through.</summary>
        public static void TakeTheExam()
        {
            AnswerBoxes(title => title == "学生们开始考试了" || title == "考试结束", 0);
            if (UnityEngine.Object.FindObjectOfType<ExamPerformancePanel>() is { } result) Click(result.transform, "Close");
        }

        /// <summary>A stage's end panel applied once its button shows, and the student sources' summary confirmed (both hold the clock).</summary>
        public static void EndTheStage()
        {
            if (UnityEngine.Object.FindObjectOfType<StageEndPanel>() is { } stage && stage.applybtn.gameObject.activeSelf) Click(stage.transform, "Apply");
            if (UnityEngine.Object.FindObjectOfType<StudentSourceSummaryPanel>() is { } summary) Click(summary.transform, "Confirm");
        }

        /// <summary>A stray cat's box (流浪猫), once it shows (it holds the clock and the boxes queued after it), answered 不领养.</summary>
        public static void DeclineStrayCat()
        {
            if (UIManager.Instance.IsDisplayingMessageBox()) AnswerBoxes(title => title == "流浪猫", 1);
        }

        /// <summary>A quake's rating box, once it shows (it holds the boxes queued after it), confirmed as a player closes it to play on.</summary>
        public static void AnswerQuakeRating()
        {
            if (!UIManager.Instance.IsDisplayingMessageBox()) return;
            var levels = FrameworkNs.Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.EarthquakeModule.Config.evaluationLevels;
            AnswerBoxes(title => System.Array.Exists(levels, l => l.nameI18n.GetText() == title), 0);
        }

        /// <summary>The button at this index of every shown box whose title matches, clicked.</summary>
        static void AnswerBoxes(System.Predicate<string> title, int button)
        {
            foreach (var box in UnityEngine.Object.FindObjectsOfType<CommonMessageBox>())
                if (title(box.Title.text)) box.ButtonRoot.GetComponentsInChildren<Button>()[button].onClick.Invoke();
        }

        /// <summary>A new save from the pause menu, loaded from the main menu (SaveLoadTests plays each step).</summary>
        public static void SaveAndLoad()
        {
            SaveFromThePauseMenu();
            Click(UnityEngine.Object.FindObjectOfType<ArchiveUIPanel>().transform, "Close");
            BackToMainMenu();
            LoadTheFirstSave();
        }

        /// <summary>The open pause menu's main menu button, its box answered 返回, until the main menu is open.</summary>
        public static void BackToMainMenu()
        {
            Click(UnityEngine.Object.FindObjectOfType<PauseUIPanel>().transform, "MainMenu");
            Frames(1);
            System.Linq.Enumerable.First(System.Linq.Enumerable.SelectMany(UnityEngine.Object.FindObjectsOfType<CommonMessageBox>(), box => box.GetComponentsInChildren<Button>()),
                b => b.GetComponentInChildren<TMPro.TMP_Text>()?.text == FrameworkNs.Framework.I18nMgr.GetText("返回")).onClick.Invoke();
            Assert.True(Until(Program.MainMenuOpen));
        }

        /// <summary>The pause menu's save list saves the game as a new save under the name its dialog offers; the list and the pause menu stay open.</summary>
        public static Transform SaveFromThePauseMenu()
        {
            Click(UI_Main.Instance.transform, "RightBottomPanel/Setting");
            var pause = UnityEngine.Object.FindObjectOfType<PauseUIPanel>().transform;
            Click(pause, "Save");
            Click(UnityEngine.Object.FindObjectOfType<ArchiveUIPanel>().transform, "NewSave");
            Click(UnityEngine.Object.FindObjectOfType<SaveArchivePanel>().transform, "Confirm");
            Frames(1);
            return pause;
        }

        /// <summary>The main menu's load list: its first save loaded, and frames until the game has loaded.</summary>
        public static void LoadTheFirstSave()
        {
            Click(UnityEngine.Object.FindObjectOfType<StartMainPanel>().transform, "MainMenu/LoadGame");
            var load = UnityEngine.Object.FindObjectOfType<ArchiveUIPanel>().transform;
            Click(load.Find("List/Content").GetChild(0), "");
            Click(load, "Detail/Load");
            Assert.True(Until(() => FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive && !GameLoadingManager.Instance.IsLoading));
        }
    }
}
