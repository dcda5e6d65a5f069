using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class SpeechTests
    {
        [Fact]
        public void TheAssemblyAtTheBuiltSpeechDeskStartsASpeechTwiceThroughItsPanelToItsResult() => GameProcess.Run(typeof(SpeechTests), nameof(Speech));

        static void Speech()
        {
            Play.NewGame();
            // the speech desk (furniture type 1301), unlocked when the school opens, is bought from the build panel and put down
            var desk = Play.BuildFurniture(3, new Vector3Int(6, 0, 6));
            Assert.Equal(1301, desk.furniture.FurnitureType.FurnitureTypeID);
            var completed = 0;
            Module<SpeechModule>.Instance.OnSpeechCompleted += () => completed++;

            // each afternoon the assembly asks; the player speaks, picks the theme and the topic, and closes the result
            var top = Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI);
            for (int speech = 1; speech <= 2; speech++)
            {
                Assert.True(RunUntil(() => Object.FindObjectsOfType<CommonMessageBox>().Any(b => b.Title.text == "集会")), $"{Module<TimeModule>.Instance.GameDateTime}");
                var box = Object.FindObjectsOfType<CommonMessageBox>().Single(b => b.Title.text == "集会");
                box.ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.GetComponentInChildren<TMP_Text>().text == "演讲").onClick.Invoke();
                Assert.True(Play.Until(() => top.Find("SpeechPanel(Clone)/Themes/SpeechThemeBlock(Clone)") is { gameObject.activeInHierarchy: true }));
                Play.Click(top, "SpeechPanel(Clone)/Themes/SpeechThemeBlock(Clone)");
                Assert.True(Play.Until(() => top.Find("SpeechPanel(Clone)/Topics/SpeechWordBlockV2(Clone)") != null));
                var panel = top.Find("SpeechPanel(Clone)");
                Assert.Equal("好成绩", panel.Find("Topics").GetChild(0).Find("Title").GetComponent<TextMeshProUGUI>().text);
                Play.Click(panel, "Topics/SpeechWordBlockV2(Clone)");
                Assert.True(Play.Until(() => top.Find("SpeechEnd(Clone)") != null));
                // calm at 10, the good-grades topic pleases the students: +20
                if (speech == 1)
                    Assert.Equal("30/100", top.Find("SpeechEnd(Clone)/Atmosphere/Value").GetComponent<TextMeshProUGUI>().text);
                Play.Click(top, "SpeechEnd(Clone)/Close");
                Assert.True(Play.Until(() => completed == speech));
                Assert.True(Play.Until(() => top.Find("SpeechEnd(Clone)") == null && top.Find("SpeechPanel(Clone)") == null));
            }
        }

        // the clock at the HUD's fastest speed, the boxes on the way closed
        static bool RunUntil(System.Func<bool> done)
        {
            var time = Module<TimeModule>.Instance;
            return Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                if (done())
                    return true;
                // the player closes the boxes that show on the way (a quake's rating holds the clock)
                foreach (var shown in Object.FindObjectsOfType<CommonMessageBox>())
                    shown.CloseButton.onClick.Invoke();
                return false;
            }, 60000);
        }
    }
}
