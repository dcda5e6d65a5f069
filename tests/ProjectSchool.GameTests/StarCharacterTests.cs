using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using Xunit;
using Object = UnityEngine.Object;

namespace ProjectSchool.GameTests
{
    // The star characters' jobs (StarCharacterSubModule): a student's club petition, a teacher's salary petition, a former
    // student's return.
    public class StarCharacterTests
    {
        [Fact]
        public void WithAStudentCouncilAStudentPetitionsForAClubAndThePrincipalAnswers() => GameProcess.Run(typeof(StarCharacterTests), nameof(ClubPetition));

        static void ClubPetition()
        {
            Play.NewGame();
            for (int i = 0; i < 2; i++) Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            // the first research node (researched in OrganizationPlayTests) and the student council's room (built there)
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            Play.BuildOrganization(4816940632415765407, 8, 2, 3, 3);
            // at nine a student petitions for one of the clubs not built yet, a balloon over the student
            var missions = Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            MessageBalloon balloon = null;
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                balloon = Object.FindObjectsOfType<MessageBalloon>().FirstOrDefault();
                return balloon;
            }, 3000));
            Play.Click(timeControl, "Pause");
            Assert.True(missions.TryGetOpenedOrActiveMissionById(1101, out var mission));
            var club = Assert.IsAssignableFrom<ProjectSchoolNs.OrganizationalNs.Organization>(((Zennerix.MissionSystem.MissionGrph)mission).porperty.GetPorperty("Club").value);
            Assert.Contains(club.TemplateId, new long[] { 8, 9 });
            // a click on the balloon answers it: the reward panel shows the club's reward, taken it is in the school's bag
            balloon.button.onClick.Invoke();
            Play.Frames(2);
            var reward = Object.FindObjectOfType<CommonRewardPanel>();
            Play.Click(reward.transform, "Apply");
            Play.Frames(2);
            Assert.True(missions.IsCompletedMission(1101));
            Assert.Contains(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template.Id == (club.TemplateId == 8 ? 2 : 1));
        }
    }
}
