using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class BuildPanelTests
    {
        [Fact]
        public void TheBuildPanelClosesByItsCloseButton() => GameProcess.Run(typeof(BuildPanelTests), nameof(CloseTheBuildPanel));

        [Fact]
        public void ADesksInspectorOpensOnAClickAndSellsIt() => GameProcess.Run(typeof(BuildPanelTests), nameof(InspectAndSellADesk));

        static void CloseTheBuildPanel()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Build");
            Play.Frames(2);
            Assert.True(hud.BuildPanel.isOpen);
            Play.Click(hud.BuildPanel.transform, "Close");
            Play.Frames(2);
            Assert.False(hud.BuildPanel.isOpen);
            Assert.False(hud.BuildPanel.gameObject.activeSelf);
        }

        static void InspectAndSellADesk()
        {
            Play.NewGame();
            var cell = new Vector3Int(10, 0, 10);
            var desk = Play.BuildFurniture(2, cell);
            Assert.Equal(2, desk.furniture.Id);

            // a click on the desk opens its inspector; the inspector's sell tool asks, and the answer sells it
            Play.PointAt(cell);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = Assert.IsType<FurnitureInspecter>(ObjectInspectorPanel.Instance.CurrentInspector);
            Assert.True(inspector.gameObject.activeInHierarchy);
            Assert.Equal(desk.furniture.GetFurnitureName(), inspector.FurnitureNameTex.text);
            var money = Module<SchoolModule>.Instance.money;
            Play.Click(inspector.transform, "Tools/Sell");
            var box = Play.Box(Framework.I18nMgr.GetText("家具将被拆除"));
            box.ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.True(desk.IsDestroy);
            Assert.Equal(money + desk.furniture.GetSellPrice(), Module<SchoolModule>.Instance.money);
        }
    }
}
