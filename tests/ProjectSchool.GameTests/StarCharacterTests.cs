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
    // student's return, the club consultant's reminder and the star finder.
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
            // a click on the balloon answers it: the petition's box shows the club's name and the student's words, agreed to the
            // reward panel shows the club's reward, taken it is in the school's bag
            balloon.button.onClick.Invoke();
            Play.Frames(2);
            var words = Play.Box(club.GetOrganizationTemplateName());
            Assert.Equal(club.TemplateId == 8 ? "篮球社" : "音乐社", words.Title.text);
            Assert.Equal(club.TemplateId == 8 ? "我们想成立篮球社，一起在球场上挥洒汗水！" : "我们想成立音乐社，用歌声和乐器让校园更热闹！", words.InfoMessage.text);
            Click(words, "同意");
            Play.Frames(2);
            var reward = Object.FindObjectOfType<CommonRewardPanel>();
            Play.Click(reward.transform, "Apply");
            Play.Frames(2);
            Assert.True(missions.IsCompletedMission(1101));
            Assert.Contains(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template.Id == (club.TemplateId == 8 ? 2 : 1));
        }

        [Fact]
        public void ATeacherWithANewCertificateAsksForARaiseAndTheApprovedRaiseLiftsHerSalary() => GameProcess.Run(typeof(StarCharacterTests), nameof(SalaryPetition));

        static void SalaryPetition()
        {
            Play.NewGame();
            var characters = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance;
            var teacher = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());
            var staff = (ProjectSchoolNs.CharacterNs.Staff)teacher.CharacterInfo.Job;
            var salary = staff.Salary;
            // the researcher's certificate (earned by research in EconomyTests) raises the pay she expects
            staff.UnlockCertificateAndRefresh(2311);
            // over the next day her wish for more pay grows until, in working hours, she asks for a raise
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            CommonMessageBox box = null;
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                box = Object.FindObjectsOfType<CommonMessageBox>().FirstOrDefault(b => b.Title.text == "加薪");
                return box;
            }, 20000));
            Assert.True(Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.IsOpenedOrActivedMissionById(1102));
            Play.Click(timeControl, "Pause");
            // the principal approves: her salary is set anew from her abilities and certificate, and the petition is done
            Click(box, "批准");
            Play.Frames(2);
            Click(Play.Box("批准加薪"), "确定");
            Play.Frames(2);
            Assert.Equal(salary + 100, staff.Salary);
            Assert.True(Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.IsCompletedMission(1102));
        }

        [Fact]
        public void AStudentWhoDroppedOutComesBackToVisitWithAGiftAndStaysToTeach() => GameProcess.Run(typeof(StarCharacterTests), nameof(StudentBack));

        static void StudentBack()
        {
            Play.NewGame();
            var student = Play.RecruitStudent();
            var topStudent = Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            // the school's score reaches level 3, as the graduation challenge's reward gives it (EconomyTests plays it through)
            Module<ProjectSchoolNs.SchoolScoreNs.SchoolScoreModule>.Instance.ModifyScore("挑战", 3000);
            Play.Frames(2);
            Assert.Equal(3, Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.schoolLv);
            // a student whose exam score is below 60 stays to teach with a race from the generation row above the school's level (the
            // fourth, at level 3), and his gift is still taken
            var teacher = DropOutAndStayToTeach(student);
            Assert.Equal(4, ((ProjectSchoolNs.CharacterNs.Teacher)teacher.CharacterInfo.Job).Race.Rank);
            Play.Click(Object.FindObjectOfType<CommonRewardPanel>().transform, "Apply");
            Play.Frames(2);
            Assert.True(Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.IsCompletedMission(1103));
            Assert.Contains(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template.Id == 3);
            // a student who leaves with a score above 90 comes back from the second teachers' market, a race above the first's
            ((ProjectSchoolNs.CharacterNs.Student)topStudent.CharacterInfo.Job).ExaminationResult.ExamScore = 96;
            teacher = DropOutAndStayToTeach(topStudent);
            Assert.Equal(2, ((ProjectSchoolNs.CharacterNs.Teacher)teacher.CharacterInfo.Job).Race.Rank);
        }

        // The player clicks the student, who later drops out (as in CharacterClockTests); the day after next, at ten, the former
        // student comes back to visit with a gift, and the principal asks him to stay and teach: he is hired as a teacher under
        // his own name, with the alumnus' tag.
        static Zennerix.CharacterSystem.CharacterEntity DropOutAndStayToTeach(Zennerix.CharacterSystem.CharacterEntity student)
        {
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(student);
            Play.Frames(2);
            Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.DropOutStudent(student);
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            CommonMessageBox box = null;
            Assert.True(Play.Until(() =>
            {
                // a stray cat's box holds the visit's box back; the other boxes before it are closed
                Play.RunFastStep();
                return box = Play.ShownBox("校友回访");
            }, 40000));
            Play.Click(timeControl, "Pause");
            Assert.Equal(student.CharacterInfo.CharacterName + "回来了！\n当年退学离开的他回来看望大家，说一直怀念在学校的日子。", box.InfoMessage.text);
            Click(box, "留校任教");
            Play.Frames(2);
            var teacher = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.characterList
                .Single(c => c.CharacterInfo.Job is ProjectSchoolNs.CharacterNs.Teacher && c.CharacterInfo.CharacterName == student.CharacterInfo.CharacterName);
            Assert.True(teacher.CharacterInfo.Tags.ContainsKey(4276));
            return teacher;
        }

        [Fact]
        public void AClubWithoutACoachRemindsThePrincipalThroughAStudent() => GameProcess.Run(typeof(StarCharacterTests), nameof(ConsultantReminder));

        static void ConsultantReminder()
        {
            Play.NewGame();
            for (int i = 0; i < 2; i++) Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            // the clubs' research and the basketball club's room with no coach (as in ClubTests)
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2302);
            var room = Play.BuildOrganization(8, 6, 2, 3, 3);
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new UnityEngine.Vector3Int(6, 0, 2), default, UnityEngine.Vector3.one);
            Assert.True(Play.Until(() => room.isEnable, 120));
            // at two a student asks, from a balloon, for the club's coach
            var missions = Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                return missions.IsOpenedOrActivedMissionById(1104);
            }, 6000));
            Play.Click(timeControl, "Pause");
            Assert.True(missions.TryGetOpenedOrActiveMissionById(1104, out var mission));
            var student = ((Zennerix.MissionSystem.MissionGrph)mission).porperty.GetPorperty("character").value;
            MessageBalloon balloon = null;
            Assert.True(Play.Until(() => balloon = Object.FindObjectsOfType<MessageBalloon>().FirstOrDefault(b => b.target == student), 10));
            balloon.button.onClick.Invoke();
            Play.Frames(2);
            var box = Object.FindObjectsOfType<CommonMessageBox>().Single(b => b.Title.text == "社团指导老师");
            Assert.Equal("我们社团还没有指导老师，希望校长能安排一位老师来指导我们。", box.InfoMessage.text);
            Click(box, "知道了");
            Play.Frames(2);
            Assert.True(missions.IsCompletedMission(1104));
        }

        [Fact]
        public void AClubRaisedALevelByAMatchNamesItsStar() => GameProcess.Run(typeof(StarCharacterTests), nameof(StarFinder));

        static void StarFinder()
        {
            Play.NewGame();
            // the basketball club with its coach and two members, raised a level by a won match (as ClubTests plays them)
            var characters = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance;
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2302);
            var room = Play.BuildOrganization(8, 6, 2, 3, 3);
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new UnityEngine.Vector3Int(6, 0, 2), default, UnityEngine.Vector3.one);
            Assert.True(Play.Until(() => room.isEnable, 120));
            Assert.True(Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.TryGetClub(1, out var club));
            Assert.True(club.ClubWidget.coachJobSlot.SetupCharacter(characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2())));
            var members = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            foreach (var member in members)
                Assert.True(club.ClubWidget.memberJobslot.SetupCharacter(member));
            Play.Frames(5);
            club.LevelUp();
            Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.OnClubMatchLevelUp?.Invoke(club);
            // the club's strongest member is named its star
            var box = Play.Box("社团之星");
            var star = members.OrderByDescending(m => ((ProjectSchoolNs.CharacterNs.Student)m.CharacterInfo.Job).GetClubData(club).ability.power).First();
            Assert.Equal($"社团升级了！{star.CharacterInfo.Name.GetText()}在比赛中表现最为出色，被推选为社团的明星队员。", box.InfoMessage.text);
            Click(box, "太好了");
            Play.Frames(2);
            Assert.True(Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.IsCompletedMission(1105));
        }

        // the button of that text on the message box
        static void Click(CommonMessageBox box, string text) => box.ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()
            .First(b => b.GetComponentInChildren<TMPro.TMP_Text>().text == text).onClick.Invoke();
    }
}
