using System;
using System.IO;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class SchoolLifeConfigTests
    {
        // The clock at the HUD's fastest speed until done (the game sets it back to normal at each day's start).
        static bool Run(Func<bool> done, int maxFrames = 300000)
        {
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            return Play.Until(() =>
            {
                Play.AnswerQuakeRating();
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple) Play.Click(timeControl, "Speed4");
                return done();
            }, maxFrames);
        }

        [Fact]
        public void AWeekAtQuadrupleSpeedLogsNoError() => GameProcess.Run(typeof(SchoolLifeConfigTests), nameof(WeekAtQuadrupleSpeed));

        // A new game with a class of two students (CourseTests plays its building and admission) played for a week at the
        // HUD's fastest speed: the school's life logs no error, and the HUD's clock and time keys work after the month's exam.
        static void WeekAtQuadrupleSpeed()
        {
            Play.NewGame();
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            for (int i = 0; i < 2; i++) Assert.True(cls.ClassMember.SetupCharacter(Play.RecruitStudent()));
            var time = Module<TimeModule>.Instance;
            int started = 0;
            time.OnGameDayStart += day => started++;
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            // the player closes the milestones and plays the month's exam through its boxes and panels
            var ok = Run(() =>
            {
                if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones) Play.Click(milestones.transform, "Close");
                Play.TakeTheExam();
                Play.DeclineStrayCat(); // it holds the exam's box queued behind it
                if (UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.StudentSourceSummaryPanel>() is { } summary) Play.Click(summary.transform, "Confirm");
                return started == 7;
            });
            Console.SetError(stderr);
            Assert.True(ok, $"{started} {time.GameDateTime}");
            GameProcess.AssertNoErrors(log.ToString());
            // after the exam the HUD's status panel is back: its clock reads on, and Space pauses and resumes the clock
            Assert.True(UI_Main.Instance.uiMainPanel.gameObject.activeInHierarchy);
            var clock = UI_Main.Instance.uiMainPanel.transform.Find("Clock/Time").GetComponent<TMPro.TMP_Text>();
            var shown = clock.text;
            Assert.True(Play.Until(() => clock.text != shown), shown);
            BuildModeTests.Tap(UnityEngine.InputSystem.Key.Space);
            Assert.Equal(SimulationSpeedType.NoSpeed, time.SimulationSpeed.Type);
            BuildModeTests.Tap(UnityEngine.InputSystem.Key.Space);
            Assert.NotEqual(SimulationSpeedType.NoSpeed, time.SimulationSpeed.Type);
        }

        [Fact]
        public void AStrayCatIsAdoptedAndLivesItsDay() => GameProcess.Run(typeof(SchoolLifeConfigTests), nameof(CatAdopted));

        // A stray cat comes to the school while the clock runs, with a name; the player adopts it in the mission's box, renames
        // it in the rename panel, and the cat lives on at the school into the next day: it walks from where it waited, eats,
        // sleeps, plays and relieves itself (each need refills in the branch its thinking chose for it).
        static void CatAdopted()
        {
            Play.NewGame();
            var cats = Module<CharacterModule>.Instance.CatSubModule;
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            var ok = Run(() => cats.RecruitcatList.Count > 0);
            Console.SetError(stderr);
            Assert.True(ok, log.ToString());
            GameProcess.AssertNoErrors(log.ToString());
            var cat = Assert.Single(cats.RecruitcatList);
            Assert.Contains(cat, cats.catList);
            // the boxes queued before the cat's are answered first, one at a time, as they show
            CommonMessageBox box = null;
            Assert.True(Play.Until(() =>
            {
                var shown = UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Where(b => !(b is CommonSoftMessageBoxV2)).ToArray();
                box = shown.FirstOrDefault(b => b.Title.text == "流浪猫");
                if (box == null && shown.Length > 0)
                {
                    var buttons = shown[0].ButtonRoot.GetComponentsInChildren<Button>();
                    (buttons.Length > 0 ? buttons[0] : shown[0].CloseButton).onClick.Invoke();
                }
                return box != null;
            }, 1200), string.Join(",", UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Select(b => b.Title.text)));
            box.ButtonRoot.GetComponentsInChildren<Button>()[0].onClick.Invoke();
            Play.Frames(2);

            var rename = UnityEngine.Object.FindObjectOfType<CatRenamePanel>();
            Assert.Same(cat, rename.currentCat);
            Assert.NotEmpty(rename.input.text); // the stray comes with a name from the cats' name list
            rename.input.text = "橘子";
            rename.applyBTN.button.onClick.Invoke();
            Play.Frames(2);
            Assert.Equal("橘子", cat.CharacterInfo.CharacterName);
            Assert.Empty(cats.RecruitcatList);

            var time = Module<TimeModule>.Instance;
            var day = time.GameDateTime.Day;
            Assert.True(cat.TryGetCharacterCustomProperty(CharacterCustomPropertyType.CatPhysiologicalProperty, out CatPhysiologicalProperty needs), "no needs");
            var from = cat.Position;
            var (hunger, sleep, fun, bowels) = (needs.Hunger, needs.Sleep, needs.Entertainment, needs.Intestinal);
            bool walked = false, ate = false, slept = false, played = false, pooed = false;
            Run(() =>
            {
                // a box that stops the clock (an earthquake drill's result, say) is answered
                var shown = UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Where(b => !(b is CommonSoftMessageBoxV2)).ToArray();
                if (time.IsTimeLock && shown.Length > 0)
                {
                    var buttons = shown[0].ButtonRoot.GetComponentsInChildren<Button>();
                    (buttons.Length > 0 ? buttons[0] : shown[0].CloseButton).onClick.Invoke();
                }
                walked |= Vector3.Distance(from, cat.Position) > 2f;
                ate |= needs.Hunger > hunger;
                slept |= needs.Sleep > sleep;
                played |= needs.Entertainment > fun;
                pooed |= needs.Intestinal > bowels;
                (hunger, sleep, fun, bowels) = (needs.Hunger, needs.Sleep, needs.Entertainment, needs.Intestinal);
                return walked && ate && slept && played && pooed || time.GameDateTime.Day != day && time.IsGameDayStart;
            }, 100000);
            Assert.Contains(cat, cats.catList);
            Assert.True(walked && ate && slept && played && pooed, $"{time.GameDateTime} {from} {cat.Position} {walked} {ate} {slept} {played} {pooed}");
        }

        [Fact]
        public void AFestivalIsChosenAtTheMonthsStartAndEndsWithItsExam() => GameProcess.Run(typeof(SchoolLifeConfigTests), nameof(Festival));

        // Once the advanced research is done (TechnologyClubDispatchTests researches it), the next month's first day offers
        // the festivals; the player holds one, and at the month's exam, which a class of two students sits (CourseTests plays
        // its building and admission), it ends with its summary box and its reward.
        static void Festival()
        {
            Play.NewGame();
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            for (int i = 0; i < 2; i++) Assert.True(cls.ClassMember.SetupCharacter(Play.RecruitStudent()));
            var technology = Module<ProjectSchoolNs.TechnologyModule>.Instance;
            technology.ForceUnlockTechnology(2301);
            technology.ForceUnlockTechnology(2302);
            var festivals = Module<ProjectSchoolNs.FestivalModule>.Instance;
            Assert.True(festivals.GameFunction.IsUnlock);
            ProjectSchoolNs.UINs.FestivalSelectPanel panel = null;
            var time = Module<TimeModule>.Instance;
            // the player plays on at the fastest speed and takes the month's exams through their boxes and panels
            void PlayOn()
            {
                Play.RunFastStep();
                Play.TakeTheExam();
                Play.EndTheStage();
            }
            Assert.True(Play.Until(() =>
            {
                PlayOn();
                return panel = UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.UINs.FestivalSelectPanel>();
            }, 300000), $"{time.GameDateTime}");
            Assert.Equal(1, time.GameDateTime.Day);
            Assert.Equal("校园文化节", panel.festivalTitleText.text);
            Play.Click(panel.transform, "Confirm");
            Play.Frames(2);
            Assert.Equal(4231, festivals.currentFestival.id);
            Assert.False(panel);

            // the month's exam closes the festival: its summary box, then its reward panel
            CommonMessageBox end = null;
            // the player answers the boxes that stop the clock before it (an earthquake drill's result, say)
            Assert.True(Play.Until(() =>
            {
                PlayOn();
                // the exam's boxes that PlayOn answered this frame are still there until the frame ends
                var shown = UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Where(b => !(b is CommonSoftMessageBoxV2) && b.Title.text != "学生们开始考试了" && b.Title.text != "考试结束").ToArray();
                end = shown.FirstOrDefault(b => b.Title.text == "节日结束");
                if (end == null && time.IsTimeLock && shown.Length > 0)
                {
                    var buttons = shown[0].ButtonRoot.GetComponentsInChildren<Button>();
                    (buttons.Length > 0 ? buttons[0] : shown[0].CloseButton).onClick.Invoke();
                }
                return end != null;
            }, 300000),
                $"{time.GameDateTime} {string.Join(",", UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().Select(b => b.Title.text))}");
            Assert.Equal("校园文化节圆满结束了！", end.InfoMessage.text);
            var gold = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.CurrencyPacket.Gold;
            end.ButtonRoot.GetComponentsInChildren<Button>()[0].onClick.Invoke();
            Play.Frames(2);
            UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.CommonRewardPanel>().ApplyBtn.onClick.Invoke();
            Play.Frames(2);
            Assert.Null(festivals.currentFestival);
            Assert.Equal(gold + 500, Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.CurrencyPacket.Gold);
        }

        [Fact]
        public void TheGraduationPhotoOffersItsPoses() => GameProcess.Run(typeof(SchoolLifeConfigTests), nameof(GraduationPhotoPoses));

        // The graduation photo (EconomyTests.Graduation brings it on through a year's exam) offers its poses beside the
        // expressions; the player picks one, takes the shot and keeps it.
        static void GraduationPhotoPoses()
        {
            Play.NewGame();
            Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.OpenGraphMission(5047798412848549956);
            ProjectSchoolNs.GraduationPhotoPanel panel = null;
            Assert.True(Play.Until(() => panel = UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.GraduationPhotoPanel>(), 600));
            var pose = Assert.Single(panel.poseRoot.GetComponentsInChildren<ProjectSchoolNs.CommonButton>());
            Assert.Equal("站立", pose.buttonText.text);
            Play.Frames(2); // the photo scene starts playing
            pose.button.onClick.Invoke();
            // the president takes it: the photo scene's president clip plays it from the moment it is chosen
            Assert.True(Module<ProjectSchoolNs.AlbumNs.AlbumModule>.Instance.currentCS.porperty.TryGetPorpertyValue("PresidentAnimation", out CharacterPlayAnimationBehaviourV2 president));
            Assert.Equal(Time.unscaledTime, president.startTime);
            Play.Click(panel.transform, "Select/TakePicture");
            Play.Frames(2);
            Play.Click(panel.transform, "Mask/Finish");
            Play.Frames(1);
            var photo = Assert.Single(Module<ProjectSchoolNs.AlbumNs.AlbumModule>.Instance.GraduationPhoto);
            Assert.Equal(4241, ((ProjectSchoolNs.AlbumNs.DataPhoto)photo).GraduationPhotoData.PoseId);
        }

        [Fact]
        public void AnExamsRewardFollowsItsMultiplier() => GameProcess.Run(typeof(SchoolLifeConfigTests), nameof(ExamReward));

        // A class of two first-years (CourseTests plays its building and admission) sits the month's exam: the gold its passing
        // students earn is their major's reward, scaled by the game's pace and by the exam reward's multiplier for that pace,
        // and the school is paid it.
        static void ExamReward()
        {
            Play.NewGame();
            var cls = (ProjectSchoolNs.OrganizationalNs.Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            for (int i = 0; i < 2; i++)
            {
                var student = Play.RecruitStudent();
                Assert.True(cls.ClassMember.SetupCharacter(student));
                // the knowledge its major asks for, as the lessons give it (TeachingTests.Exam plays them)
                foreach (var category in new[] { ProjectSchoolNs.CourseNs.CategoryType.culture, ProjectSchoolNs.CourseNs.CategoryType.science })
                    ((Student)student.Job).SecondProperty.AddValueFromType(category, 100);
            }
            var game = Module<ProjectSchoolNs.ExamNs.ExaminationMiniGameModule>.Instance;
            Assert.True(Run(() =>
            {
                if (UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel milestones) Play.Click(milestones.transform, "Close");
                return game.panel;
            }));
            Play.Box("学生们开始考试了").ButtonRoot.GetComponentsInChildren<Button>()[0].onClick.Invoke();
            Assert.True(Play.Until(() => !game.isOnExam, 2000));
            Play.Box("考试结束").ButtonRoot.GetComponentsInChildren<Button>()[0].onClick.Invoke();
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<ExamPerformancePanel>(), 600));

            var exams = Module<ProjectSchoolNs.ExamNs.ExaminationModule>.Instance;
            // each passing student earns its major's pass reward (more when perfect), each near pass the lower one
            var result = exams.SchoolExamResult;
            var preset = Module<ProjectSchoolNs.GameModeModule>.Instance.GameStartParameter.Preset;
            Student Of(ProjectSchoolNs.ExamNs.StudentExamResult r) => (Student)r.character.Job;
            var earned = result.PassedResults.Sum(r => (r.IsPerfect ? Of(r).studentSource.GetPerfectReward(Of(r).TargetMajor, 1) : Of(r).TargetMajor.GetPassReward(1)).Gold)
                + result.FailResults.Where(r => r.IsPassDotSix).Sum(r => (Of(r).TargetMajor.reward1Low * preset.ExamRewardFactor).Gold);
            Assert.True(earned > 0);
            var speeds = Module<ProjectSchoolNs.ExamNs.GameLoopSpeedModule>.Instance;
            var multiplier = speeds.Config.ExamRewardMul.GetConfig(Module<ProjectSchoolNs.GameModeModule>.Instance.GameStartParameter.gameLoopSpeed).Gold;
            var reward = Assert.Single(result.ContributionRewards, r => r.CurrencyType == ProjectSchoolNs.SchoolNs.CurrencyType.Gold);
            Assert.Equal(Mathf.CeilToInt(earned * speeds.RewardFactor * multiplier), reward.Amount);
            var gold = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.CurrencyPacket.Gold;
            Play.Click(UnityEngine.Object.FindObjectOfType<ExamPerformancePanel>().transform, "Close");
            Play.Frames(1);
            Play.Click(UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.StudentSourceSummaryPanel>().transform, "Confirm");
            Assert.True(Play.Until(() => Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.CurrencyPacket.Gold >= gold + reward.Amount, 600));
        }
    }
}
