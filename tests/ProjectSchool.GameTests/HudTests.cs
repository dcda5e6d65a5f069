/*
 * Checks the main HUD in a new game: the bottom panel's tabs open and swap panels, the cancel key
 * first closes the open panel and then brings up the pause panel, the time controls set the speed,
 * and message boxes and centre tips appear and go away. UI_Main.currentState is the shared record
 * of which panel is open, and the checks read it after the clicks they test.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class HudTests
    {
        [Fact]
        public void AHudButtonOpensItsPanel() => GameProcess.Run(typeof(HudTests), nameof(HudButtonOpensItsPanel));

        [Fact]
        public void MessageBoxesAndTipsOpenAndClose() => GameProcess.Run(typeof(HudTests), nameof(MessageBoxesAndTips));

        [Fact]
        public void TheTimeControlsSetTheGameSpeed() => GameProcess.Run(typeof(HudTests), nameof(TimeControls));

        [Fact]
        public void TheCancelKeyClosesThePanelThenPauses() => GameProcess.Run(typeof(HudTests), nameof(CancelKey));

        // The bottom panel's function buttons are tab titles: a click switches them on.
        static void HudButtonOpensItsPanel()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            Assert.NotNull(UIManager.Instance.DynamicUIRoot);
            Assert.True(hud.MainButtonPanel.gameObject.activeInHierarchy);
            // The build panel starts inactive, so its later activation can only come from the tab
            // click.
            Assert.False(hud.BuildPanel.gameObject.activeSelf);

            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Assert.Same(hud.BuildPanel, hud.currentState);
            Assert.True(hud.BuildPanel.isOpen && hud.BuildPanel.gameObject.activeInHierarchy);

            Play.ClickTab(hud.MainButtonPanel.transform, "Course");
            Play.Frames(2);
            Assert.Same(hud.CoursePanel, hud.currentState);
            // Opening the course panel turns the build panel off, so only one of them is the
            // current state.
            Assert.False(hud.BuildPanel.gameObject.activeSelf);
        }

        static void CancelKey()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Assert.Same(hud.BuildPanel, hud.currentState);

            // The first cancel closes the open panel, leaves no current state and switches the
            // Build tab title off.
            Play.PressCancel();
            Assert.Null(hud.currentState);
            Assert.False(hud.BuildPanel.gameObject.activeSelf);
            Assert.False(hud.MainButtonPanel.transform.Find("Build").GetComponent<TabTitle>().IsOn);

            // With nothing open, the next cancel opens the pause panel instead.
            Play.PressCancel();
            Assert.IsType<PauseUIPanel>(hud.currentState);
        }

        static void TimeControls()
        {
            Play.NewGame();
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Play.Click(timeControl, "Speed2");
            Assert.Equal(SimulationSpeedType.Double, Module<TimeModule>.Instance.SimulationSpeed.Type);
            Play.Click(timeControl, "Pause");
            Assert.Equal(SimulationSpeedType.NoSpeed, Module<TimeModule>.Instance.SimulationSpeed.Type);
        }

        static void MessageBoxesAndTips()
        {
            Play.NewGame();

            var soft = CommonMessageBox.NewSoftMessageBoxV2("Name", "Info");
            Play.Frames(1);
            Assert.True(soft.isOpen && soft.gameObject.activeInHierarchy);
            // The soft box sits under the dynamic root's soft message root; a click on its panel
            // button destroys it, which Unity's == null reports a frame later.
            Assert.Equal(UIManager.Instance.DynamicUIRoot.SoftMessageRootV2, soft.transform.parent);
            soft.MessagePanelButton.onClick.Invoke();
            Play.Frames(1);
            Assert.True(soft == null);

            // A box made with a null third argument still opens and counts as a displayed message
            // box until its close button destroys it.
            var box = CommonMessageBox.NewBox("Title", "Info", null);
            Play.Frames(1);
            Assert.True(box.isOpen && UIManager.Instance.IsDisplayingMessageBox());
            box.CloseButton.onClick.Invoke();
            Play.Frames(1);
            Assert.True(box == null);
            Assert.False(UIManager.Instance.IsDisplayingMessageBox());

            UIManager.Instance.ShowTips("Tip");
            var tips = UIManager.Instance.StaticUIRoot.CenterTipsHandler;
            // Shown looks for any centre tip slot holding the text Tip; the tip must be there at
            // once and gone within the 300 limit of Play.Until.
            bool Shown() => System.Array.Exists(tips.GetComponentsInChildren<CenterTipsSlot>(), slot => slot.Content == "Tip");
            Assert.True(Shown());
            Assert.True(Play.Until(() => !Shown(), 300));
        }
    }
}
