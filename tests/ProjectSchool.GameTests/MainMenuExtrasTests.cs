using ProjectSchoolNs.UINs;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class MainMenuExtrasTests
    {
        [Fact]
        public void CreditsOpenAndCloseFromTheMainMenu() => GameProcess.Run(typeof(MainMenuExtrasTests), nameof(CreditsOpenAndClose));

        static void CreditsOpenAndClose()
        {
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/Developer");
            Play.Frames(2);
            var credits = Object.FindObjectOfType<CreditsPanel>();
            Assert.True(credits.isOpen);
            Assert.NotNull(credits.transform.Find("Content/开发/Names/开发者"));
            Play.Click(credits.transform, "Close");
            Play.Frames(2);
            Assert.False(credits && credits.isOpen);
        }
    }
}
