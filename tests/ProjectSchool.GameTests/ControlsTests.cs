/*
 * Plays input-level scenarios in a new game: HUD buttons and keys against the time module's speed
 * and the calendar, camera keys and a double click on the map, the cursor and focus mode when a
 * gamepad appears, and cursor textures while the organization builder works over a room. Input
 * goes through the Input System's Keyboard, Mouse and an added XInputController, and Tap presses
 * and releases a button in separate frames. The time scenario captures standard error for its
 * whole run and hands it to GameProcess.AssertNoErrors once the clock has reached month 2.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.SemesterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zennerix;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class ControlsTests
    {
        [Fact]
        public void TheHudsTimeButtonsAndTheTimeKeysSetTheSpeedAndTheDatePassesASemesterStageAndASeason() => GameProcess.Run(typeof(ControlsTests), nameof(TimeButtonsAndKeys));

        static void TimeButtonsAndKeys()
        {
            Play.NewGame();
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            // Standard error is redirected into log from here until the month-2 wait is over, so
            // errors written while the days pass can be checked at the end.
            var log = new System.IO.StringWriter();
            var stderr = System.Console.Error;
            System.Console.SetError(log);
            Play.Click(timeControl, "Speed2");
            // The HUD's Speed2 sets Double and Pause then sets NoSpeed.
            Assert.Equal(SimulationSpeedType.Double, time.SimulationSpeed.Type);
            Play.Click(timeControl, "Pause");
            Assert.Equal(SimulationSpeedType.NoSpeed, time.SimulationSpeed.Type);
            // space resumes at the speed the clock had before the pause
            Tap(Key.Space);
            Assert.Equal(SimulationSpeedType.Double, time.SimulationSpeed.Type);
            // Digit4 selects SlowDown, and space then pauses, so space switches between paused and
            // the last speed; Digit1 returns the clock to Normal.
            Tap(Key.Digit4);
            Assert.Equal(SimulationSpeedType.SlowDown, time.SimulationSpeed.Type);
            Tap(Key.Space);
            Assert.Equal(SimulationSpeedType.NoSpeed, time.SimulationSpeed.Type);
            Tap(Key.Digit1);
            Assert.Equal(SimulationSpeedType.Normal, time.SimulationSpeed.Type);

            var seasons = Module<MapModule>.Instance.SeasonModule;
            // A new game begins in spring.
            Assert.Equal(Season.Spring, seasons.CurrentSeason);
            var semester = Module<SemesterModule>.Instance;
            // the days that start in the semester's first stage
            var stageDays = new System.Collections.Generic.List<int>();
            time.OnGameDayStart += day =>
            {
                // Records the day number of each day start on which a semester stage is active.
                if (semester.currentStage != null) stageDays.Add(time.GameDateTime.Day);
            };
            // the game sets the speed back to normal at each day's start; the player clicks x4 again
            Assert.True(Play.Until(() =>
            {
                // Checked on every step of the wait, so x4 is restored on the first step after a
                // day start drops it; 80000 caps the wait, and a failure message shows the game
                // date reached.
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return time.TimePoint.Month == 2;
            }, 80000), $"{time.GameDateTime}");
            // Standard error is restored once the long run is over, before the result checks.
            System.Console.SetError(stderr);
            Assert.Equal(Season.Summer, seasons.CurrentSeason);
            // Stage days come as 2, 3, 4 and 5, in that order and once each; a missing, repeated
            // or extra day changes the list and fails the equality.
            Assert.Equal(new[] { 2, 3, 4, 5 }, stageDays);
            Assert.Null(semester.currentStage);
            // The captured text holds everything written to standard error during the speed
            // changes and the two months; AssertNoErrors judges it.
            GameProcess.AssertNoErrors(log.ToString());
        }

        [Fact]
        public void TheMovementZoomAndRotationKeysMoveTheCameraAndADoubleClickOnTheMapFocusesIt() => GameProcess.Run(typeof(ControlsTests), nameof(CameraKeys));

        static void CameraKeys()
        {
            Play.NewGame();
            // The main control is cast to PixelCameraController for its Zoom, Rot and Camera; a
            // control of another type makes the cast throw.
            var camera = (PixelCameraController)Module<CameraModule>.Instance.MainControl;
            var start = camera.transform.position;
            // W held for 10 frames moves the camera towards larger z; the frame after release lets
            // movement end before the position is read.
            Keyboard.current.Press(Key.W);
            Play.Frames(10);
            Keyboard.current.Release(Key.W);
            Play.Frames(1);
            Assert.True(camera.transform.position.z > start.z, $"{camera.transform.position}");
            var zoom = camera.Zoom;
            // With Ctrl held, tapping W zooms instead of moving, and the zoom level drops by
            // exactly 1.
            Keyboard.current.Press(Key.LeftCtrl);
            Tap(Key.W);
            Keyboard.current.Release(Key.LeftCtrl);
            Play.Frames(1);
            Assert.Equal(zoom - 1, camera.Zoom);
            // D held for 20 frames moves the camera to a larger x than where it started.
            Keyboard.current.Press(Key.D);
            Play.Frames(20);
            Keyboard.current.Release(Key.D);
            Play.Frames(1);
            Assert.True(camera.transform.position.x > start.x, $"{camera.transform.position}");

            // the school's student source stands at the map's origin, left of the screen's centre now
            var selecter = Module<MapModule>.Instance.MapSelecterSubModule;
            // The cursor is warped to the world origin's screen point; two frames let the selecter
            // register the hovered object.
            Mouse.current.WarpCursorPosition(camera.Camera.WorldToScreenPoint(Vector3.zero));
            Play.Frames(2);
            Assert.IsType<OutsideStudentSource>(selecter.overtarget);
            // Two taps make the double click; 30 frames later the camera rests exactly on the
            // origin.
            Tap(Mouse.current.leftButton);
            Tap(Mouse.current.leftButton);
            Play.Frames(30);
            Assert.Equal(Vector3.zero, camera.transform.position);

            var rotation = camera.Rot;
            // Q changes the rotation; only a difference is checked, not its direction or size.
            Tap(Key.Q);
            Assert.NotEqual(rotation, camera.Rot);
        }

        [Fact]
        public void TheCursorShowsItsStateAndHidesInFocusModeWithAGamepad() => GameProcess.Run(typeof(ControlsTests), nameof(CursorAndFocus));

        static void CursorAndFocus()
        {
            Play.NewGame();
            // A new game starts with the cursor texture named Default and a visible cursor.
            Assert.Equal("Default", Cursor.texture.name);
            Assert.True(Cursor.visible);
            // a pad plugged in and its button pressed: focus mode on, the cursor hidden; a key pressed: back to keyboard and mouse
            var pad = InputSystem.AddDevice<XInputController>();
            Tap(pad.buttonSouth);
            Play.Frames(2);
            Assert.Equal(InputDeviceType.Xbox, FocusManager.Instance.InputDeviceType);
            Assert.True(FocusManager.Instance.IsFocusMode);
            Assert.False(Cursor.visible);
            Tap(Key.W);
            Play.Frames(2);
            Assert.Equal(InputDeviceType.KeyboardMouse, FocusManager.Instance.InputDeviceType);
            Assert.False(FocusManager.Instance.IsFocusMode);
            Assert.True(Cursor.visible);
        }

        [Fact]
        public void TheCursorTakesTheBuildersStatesOverARoomAndGoesBack() => GameProcess.Run(typeof(ControlsTests), nameof(CursorWhileBuilding));

        static void CursorWhileBuilding()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var map = Module<MapModule>.Instance;
            // A building with a fresh unique id gets a 4 by 4 floor of cells, x and z from 1 to 4
            // at height 0, in style 1.
            var building = map.BuildingSubModule.CreateBuilding(Utilities.NewUniqueLongId(), 1);
            var cells = new System.Collections.Generic.List<Vector3Int>();
            for (int x = 1; x < 5; x++)
                for (int z = 1; z < 5; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddBuildingPoints(building, cells, BuildingSubModule.GetBuildingStyleById(1));
            Play.Frames(2);
            // the academic office from the build panel's facility tab, its room dragged out in the building
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Play.ClickTab(hud.BuildPanel.transform, "Tabs/FacilityTitle");
            Play.Frames(2);
            // The facility widget whose template organization has id 2 is picked; Single fails if
            // none or more than one match.
            hud.BuildPanel.transform.Find("Tabs/FacilityTab").GetComponentsInChildren<FacilityUIWidget>()
                .Single(w => w.GenericData.templeteOrganization.Id == 2).GetComponent<Button>().onClick.Invoke();
            // While the room is being placed, the cursor keeps its default texture.
            Play.PointAt(new Vector3Int(2, 0, 2));
            Assert.Equal("Default", Cursor.texture.name);
            // A press at (2,2), a move to (3,3) and a release drag out a room inside the
            // building's cells.
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Play.PointAt(new Vector3Int(3, 0, 3));
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            // the mode panel's area tool, then the mouse over the room: the room can be picked up
            hud.UITopSSM.OrganizationModePanel.transform.Find("Modes/Add").GetComponent<Toggle>().isOn = true;
            Play.Frames(2);
            // Turning on the Add toggle switches the global tools to the organization builder.
            Assert.Equal(GlobalToolsModule.BuilderType.OrganizationBuilder, GlobalToolsModule.instance.currentBuilderType);
            Play.PointAt(new Vector3Int(2, 0, 2));
            // Over the room the cursor shows PrepareCrawl, then Crawling while the button is held,
            // and PrepareCrawl again after release.
            Assert.Equal("PrepareCrawl", Cursor.texture.name);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Assert.Equal("Crawling", Cursor.texture.name);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            Assert.Equal("PrepareCrawl", Cursor.texture.name);
            // the mode panel's delete tool, then the area tool again
            var modes = hud.UITopSSM.OrganizationModePanel.transform.Find("Modes");
            // The Delete tool gives the Delete texture; switching back to Add restores
            // PrepareCrawl with the mouse still over the room.
            modes.Find("Delete").GetComponent<Toggle>().isOn = true;
            Play.Frames(2);
            Assert.Equal("Delete", Cursor.texture.name);
            modes.Find("Add").GetComponent<Toggle>().isOn = true;
            Play.Frames(2);
            Assert.Equal("PrepareCrawl", Cursor.texture.name);
            // off the room the cursor is back to its default
            Play.PointAt(new Vector3Int(8, 0, 8));
            Assert.Equal("Default", Cursor.texture.name);
        }


        /// <summary>
        /// Maps a key to its control on the current keyboard, so keys, mouse buttons and pad
        /// buttons all go through the same tap.
        /// </summary>
        static void Tap(Key key) => Tap(Keyboard.current[key]);

        static void Tap(UnityEngine.InputSystem.Controls.ButtonControl button)
        {
            // Press and release fall in separate frames, so the game gets a frame with the button
            // down followed by a frame with it up.
            button.Press();
            Play.Frames(1);
            button.Release();
            Play.Frames(1);
        }
    }
}
