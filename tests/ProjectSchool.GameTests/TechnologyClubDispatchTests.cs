using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Zennerix.School.Subject;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class TechnologyClubDispatchTests
    {
        static void ClickTab(Transform root, string path) => root.Find(path).GetComponent<TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));

        static void PressCancel()
        {
            Keyboard.current.Press(Key.Escape);
            Play.Frames(1);
            Keyboard.current.Release(Key.Escape);
            Play.Frames(1);
        }

        // a room of the template dragged out with the organization builder, its desk placed and a teacher in its first job slot
        static Organization BuildRoom(long templateId, int at)
        {
            var organizations = Module<OrganizationModule>.Instance;
            var map = Module<MapModule>.Instance;
            Assert.True(organizations.TryGetOrganizationTemplete(templateId, out Organization template));
            var facilityTemplate = template.BuildFacility.facility;
            var room = map.CreateNewRoomFromFacility(facilityTemplate);
            var cells = new List<Vector3Int>();
            for (int x = at; x < at + 2; x++)
                for (int z = 2; z < 4; z++)
                    cells.Add(new Vector3Int(x, 0, z));
            map.AddRoomPoints(room, cells);
            var facility = map.FacilitySubModule.CreateNewFacility(room, facilityTemplate);
            var organization = organizations.CreateOrganizationFromTemplate(template, facility);
            organization.SetNewInstanceNumber();
            organization.SetParent(organizations.RootOrganization);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(at, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => organization.isEnable, 120));
            var characters = Module<CharacterModule>.Instance;
            var staff = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(organization.JobSlotDict.Values.First().SetupCharacter(staff));
            return organization;
        }

        [Fact]
        public void AResearchRoomOpensTheTreeAndANodeIsResearchedOverTheDaysAndUnlocksTheNext() => GameProcess.Run(typeof(TechnologyClubDispatchTests), nameof(Research));

        static void Research()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var technology = Module<TechnologyModule>.Instance;
            Assert.False(hud.MainButtonPanel.transform.Find("Research").gameObject.activeSelf);
            // the research room registers itself and unlocks research: the HUD shows its button
            BuildRoom(3, 2);
            Play.Frames(5);
            Assert.True(hud.MainButtonPanel.transform.Find("Research").gameObject.activeSelf);
            ClickTab(hud.MainButtonPanel.transform, "Research");
            Play.Frames(5);
            Assert.Same(hud.technologyPanel, hud.currentState);
            var stage = hud.technologyPanel.transform.Find("StageGraph/Content");
            Transform Block(long id) => Enumerable.Range(0, stage.childCount).Select(stage.GetChild).First(b => b.GetComponent<TechnologyElementUI>().GetDataObject() is TechnologyNode n && n.Id == id);
            // the first stage's node opens the tree; the next waits for it
            Assert.True(technology.IsUnlocked(technology.GetTechnologyItemInfo(2301).Data));
            Assert.False(technology.IsUnlocked(technology.GetTechnologyItemInfo(2302).Data));
            Play.Click(Block(2301), "Research");
            Assert.Equal(2301, technology.CurrentResearchId);
            // the tree is closed and the days run at the fastest speed until the node is researched
            PressCancel();
            Assert.Null(hud.currentState);
            var time = Module<TimeModule>.Instance;
            var day = time.TotalDay;
            var timeControl = hud.uiMainPanel.transform.Find("TimeControl");
            Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(timeControl, "Speed4");
                return technology.CheckIsResearched(2301);
            }, 40000);
            Assert.True(technology.CheckIsResearched(2301));
            Assert.True(time.TotalDay - day >= 1);
            Assert.NotNull(Object.FindObjectOfType<TechnologyUnlockMessageBox>());
            // the next node, whose parent it is, can now be researched
            Assert.True(technology.IsUnlocked(technology.GetTechnologyItemInfo(2302).Data));
        }
    }
}
