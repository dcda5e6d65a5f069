using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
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
        public void ASpeechAtTheDeskRunsThroughItsPanelToItsResult() => GameProcess.Run(typeof(SpeechTests), nameof(Speech));

        static void Speech()
        {
            Play.NewGame();
            // the speech desk (furniture type 1301) with its speech event circle
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(3, new Vector3Int(3, 0, 3), default, Vector3.one);
            Play.Frames(5);
            var completed = false;
            Module<SpeechModule>.Instance.OnSpeechCompleted += () => completed = true;

            Module<SpeechModule>.Instance.StartSpeech();

            var top = Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI);
            Assert.True(Play.Until(() => top.Find("SpeechPanel(Clone)/Themes/SpeechThemeBlock(Clone)") is { gameObject.activeInHierarchy: true }));
            Play.Click(top, "SpeechPanel(Clone)/Themes/SpeechThemeBlock(Clone)");
            Assert.True(Play.Until(() => top.Find("SpeechPanel(Clone)/Topics/SpeechWordBlockV2(Clone)") != null));
            var panel = top.Find("SpeechPanel(Clone)");
            Assert.Equal("Good grades", panel.Find("Topics").GetChild(0).Find("Title").GetComponent<TextMeshProUGUI>().text);
            Play.Click(panel, "Topics/SpeechWordBlockV2(Clone)");
            Assert.True(Play.Until(() => top.Find("SpeechEnd(Clone)") != null));
            // calm at 10, the good-grades topic pleases the students: +20
            Assert.Equal("30/100", top.Find("SpeechEnd(Clone)/Atmosphere/Value").GetComponent<TextMeshProUGUI>().text);
            Play.Click(top, "SpeechEnd(Clone)/Close");
            Assert.True(Play.Until(() => completed));
        }
    }
}

