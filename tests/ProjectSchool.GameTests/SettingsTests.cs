using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class SettingsTests
    {
        [Fact]
        public void VolumeAndVSyncAppliedInTheSettingsWindowAreKeptAfterARestart()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(SettingsTests), nameof(ChangeVolumeAndVSync), data);
            GameProcess.Run(typeof(SettingsTests), nameof(VolumeAndVSyncKept), data);
        }

        static void ChangeVolumeAndVSync()
        {
            var window = OpenSettingsFromTheMainMenu();
            SelectTab(window, "Audio");
            window.Find("Pages/Audio/GlobalVolume/Slider").GetComponent<Slider>().value = 0.3f;
            SelectTab(window, "Graphic");
            Play.Click(window, "Pages/Graphic/VSync/Switch/Left");
            Play.Click(window, "Confirm");
            Assert.Equal(0.3f, Settings.AudioSettings.MainVolume.RawValue);
            Assert.Equal(0, QualitySettings.vSyncCount);
        }

        static void VolumeAndVSyncKept()
        {
            var window = OpenSettingsFromTheMainMenu();
            Assert.Equal(0.3f, Settings.AudioSettings.MainVolume.RawValue);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(0.3f, window.Find("Pages/Audio/GlobalVolume/Slider").GetComponent<Slider>().value);
        }

        static GameSettings Settings => Singleton<GameSettingManager>.Instance.GameSettings;

        static Transform OpenSettingsFromTheMainMenu()
        {
            Play.Click(Play.StartToMainMenu(), "MainMenu/Option");
            Play.Frames(1);
            return Object.FindObjectOfType<SettingWindow>().transform;
        }

        static void SelectTab(Transform window, string tab)
        {
            window.Find("Tabs/" + tab).GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(1);
        }
    }
}
