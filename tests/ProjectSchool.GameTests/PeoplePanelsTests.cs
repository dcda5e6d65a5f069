using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    // The people's panels: the teacher and staff lists, training plans and certificates, a student inside a building, tags and
    // buffs, the school's uniform, the clock's timetable.
    public class PeoplePanelsTests
    {
        static CharacterModule Characters => Module<CharacterModule>.Instance;

        /// <summary>The HUD's data button, then the overview's button of that list.</summary>
        static void OpenList(string button)
        {
            UI_Main.Instance.PopAllStates();
            Play.Click(Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            Play.Frames(2);
            Play.Click(UI_Main.Instance.dataPanel.transform, "Pages/概览/" + button);
            Play.Frames(2);
        }

        static CharacterEntity[] Listed(UIPanelBase panel) => panel.GetComponentsInChildren<CharacterCardV2>().Select(c => c.curCharacter).ToArray();

        [Fact]
        public void TheTeacherAndStaffListsOpenListFilterAndRecruit() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(StaffLists));

        static void StaffLists()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            // Data → overview → Teachers: the list opens empty; its recruit button opens the teacher market, where one is hired
            OpenList("Teachers");
            Assert.Same(hud.staffPanel, hud.currentState);
            var president = Assert.Single(Listed(hud.staffPanel));
            Play.Click(hud.staffPanel.transform, "Recruit");
            Play.Frames(2);
            var market = hud.currentState.transform.Find("TeacherRecruitPanel/Page0");
            Play.Click(market, "Confirm");
            Play.Frames(2);
            Play.Click(market.GetComponentsInChildren<StaffRecruitCard>().Single(c => c.isActiveAndEnabled).transform, "Content/Recruit");
            var teacher = Assert.Single(Characters.TeacherSubModule.staffList, c => c != president);
            // the list shows her under All and under her subject's tab, not under another's
            OpenList("Teachers");
            Assert.Equal(new[] { president, teacher }.ToHashSet(), Listed(hud.staffPanel).ToHashSet());
            var tabs = new[] { "Science", "Culture", "Sports", "Arts" };
            var own = tabs[(int)((Teacher)teacher.Job).CategoryType];
            Play.ClickTab(hud.staffPanel.transform, "Tabs/" + own);
            Play.Frames(2);
            Assert.Contains(teacher, Listed(hud.staffPanel));
            Play.ClickTab(hud.staffPanel.transform, "Tabs/" + tabs.First(t => t != own));
            Play.Frames(2);
            Assert.DoesNotContain(teacher, Listed(hud.staffPanel));

            // Data → overview → Staff: the security guard hired from its recruit button is listed under All and under the guards' tab
            OpenList("Staff");
            Assert.Same(hud.otherStaffPanel, hud.currentState);
            var assistant = Assert.Single(Listed(hud.otherStaffPanel)); // the principal's assistant
            Play.Click(hud.otherStaffPanel.transform, "Recruit");
            Play.Frames(2);
            market = hud.currentState.transform.Find("OtherStaffRecruitPanel/Page0");
            Play.Click(market, "Confirm");
            Play.Frames(2);
            Play.Click(market.GetComponentsInChildren<StaffRecruitCard>().Single(c => c.isActiveAndEnabled).transform, "Content/Recruit");
            var guard = Assert.Single(Characters.OtherStaffSubModule.staffList, c => c != assistant);
            OpenList("Staff");
            Play.ClickTab(hud.otherStaffPanel.transform, "Tabs/Security");
            Play.Frames(2);
            Assert.Equal(new[] { assistant, guard }.ToHashSet(), Listed(hud.otherStaffPanel).ToHashSet()); // she is of the default (security) race
        }

        /// <summary>Data → overview → Teachers, and the list's recruit button: the teacher market's first page.</summary>
        static Transform OpenTeacherMarket()
        {
            OpenList("Teachers");
            Play.Click(UI_Main.Instance.staffPanel.transform, "Recruit");
            Play.Frames(2);
            return UI_Main.Instance.currentState.transform.Find("TeacherRecruitPanel/Page0");
        }

        static StaffRecruitCard[] Cards(Transform market) => market.GetComponentsInChildren<StaffRecruitCard>().Where(c => c.isActiveAndEnabled).ToArray();

        /// <summary>The abilities that the card shows.</summary>
        static int[] Abilities(StaffRecruitCard card) => card.GetComponentInChildren<StaffAbilityWidget>().GetComponentsInChildren<CommonPropertyCellV2>().Select(p => int.Parse(p.ValueCounter.text)).ToArray();

        /// <summary>The school level that the card's mark asks for.</summary>
        static string LevelMark(StaffRecruitCard card) => card.transform.Find("Content/SchoolLevel").GetComponent<TipsBlock>().OverrideTipsData;

        [Fact]
        public void ATeacherIsHiredFromTheMarketAtSchoolLevelThree() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(HireAtLevelThree));

        static void HireAtLevelThree()
        {
            Play.NewGame();
            // the school's score reaches level 3, as the graduation challenge's reward gives it (EconomyTests plays it through)
            Module<ProjectSchoolNs.SchoolScoreNs.SchoolScoreModule>.Instance.ModifyScore("挑战", 3000);
            Play.Frames(2);
            Assert.Equal(3, Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.schoolLv);
            // the market calls an applicant from its own pool (rank 1 at every level), and her card hires her
            var market = OpenTeacherMarket();
            Play.Click(market, "Confirm");
            Play.Frames(2);
            var applicant = Assert.Single(Characters.teacherRecruitSubModule.RecruitableStaffList);
            Play.Click(Assert.Single(Cards(market)).transform, "Content/Recruit");
            Assert.Contains(Characters.GetCharacterEntity(applicant.Character.Id), Characters.TeacherSubModule.staffList);
            // the applications that come as the days run are of the level's own row: the newest teacher's and staff member's
            // abilities are above the second row's 200 and within the third's 300, and their cards' mark reads level 3 (the
            // staff's first-morning applicants, of the music and performance types that the rows lack, are of the default race)
            UI_Main.Instance.PopAllStates();
            var applications = new[] { Characters.teacherRecruitSubModule.RecruitableStaffList, Characters.otherStaffRecruitSubModule.RecruitableStaffList };
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return Module<TimeModule>.Instance.TotalDay > 0;
            }, 20000));
            var morning = applications.Select(a => a.LastOrDefault()).ToArray();
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return applications.All(a => a.Any() && !morning.Contains(a.Last()));
            }, 20000));
            foreach (var (list, recruit, newest) in new[] { ("Teachers", "TeacherRecruitPanel", applications[0].Last()), ("Staff", "OtherStaffRecruitPanel", applications[1].Last()) })
            {
                OpenList(list);
                Play.Click(UI_Main.Instance.currentState.transform, "Recruit");
                Play.Frames(2);
                var panel = UI_Main.Instance.currentState.transform.Find(recruit);
                Play.ClickTab(panel, "Markets/Applications");
                Play.Frames(2);
                var card = Cards(panel.Find("Applications")).Single(c => c.GenericData.RecruitableCharacter == newest);
                Assert.All(Abilities(card), a => Assert.InRange(a, 201, 300));
                Assert.Equal("需要学校等级3才可招募", LevelMark(card));
            }
        }

        [Fact]
        public void TwoTeacherApplicantsShowDifferentAbilities() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(TwoApplicants));

        static void TwoApplicants()
        {
            Play.NewGame();
            // the market's confirm calls an applicant, and again one in her place: their cards' abilities differ, as
            // the race's ranges roll them
            var market = OpenTeacherMarket();
            string Shown()
            {
                Play.Click(market, "Confirm");
                Play.Frames(2);
                // a level-1 school's applicant: her abilities are within the first row's 100 and her card's mark reads level 1
                var card = Assert.Single(Cards(market));
                Assert.All(Abilities(card), a => Assert.InRange(a, 1, 100));
                Assert.Equal("需要学校等级1才可招募", LevelMark(card));
                return string.Join("|", Abilities(card));
            }
            Assert.NotEqual(Shown(), Shown());
        }

        /// <summary>A room of the template with its desk, as the organization builder and the furniture tab put them.</summary>
        static Organization Room(long templateId, int at)
        {
            var organization = Play.BuildOrganization(templateId, at, 2, 2, 2);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(at, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => organization.isEnable, 120));
            return organization;
        }

        [Fact]
        public void ATeacherIsSentToTrainingFromHerResearchRowAndTheRoundRaisesHerAbility() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(Training));

        static void Training()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            // the academic office holds the training places; the research room its researcher (OrganizationPlayTests builds and seats them)
            Room(2, 6);
            var room = Room(3, 2);
            var teacher = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(room.JobSlotDict.Values.First().SetupCharacter(teacher));
            Play.Frames(5);

            // the research panel's row of the teacher offers training at one of the two free places
            Play.ClickTab(hud.MainButtonPanel.transform, "Research");
            Play.Frames(5);
            var row = hud.technologyPanel.GetComponentsInChildren<ResearchTeacherUIElement>().Single(r => r.GenericData.CharacterEntity == teacher);
            row.GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            var item = Object.FindObjectOfType<CommonUIMenu>().GetComponentsInChildren<CommonUIMenuItem>().Single();
            Assert.Equal("去进修(0/2)", item.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            item.GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            // the start panel, on her research ability, starts two rounds (its count's add button, then confirm)
            var start = Assert.IsType<CultivationStartPanel>(hud.currentState);
            var staff = (Staff)teacher.Job;
            var ability = staff.GetAbilityValueFromType(StaffAbilityType.ResearchingAbility);
            // typed up to its most rounds, a press on add keeps 10 and tells it once; then cleared and typed back to 1
            // key by key, the field kept as typed until the edit ends
            var count = start.transform.Find("Count").GetComponent<QuantityBar>();
            count.inputer.text = "10";
            count.inputer.onEndEdit.Invoke(count.inputer.text);
            var told = new System.Collections.Generic.List<int>();
            count.OnValueChanged += told.Add;
            start.transform.Find("Count/Add").GetComponent<ButtonOnLongPress>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Assert.Equal(new[] { 10 }, told);
            count.inputer.text = "";
            count.inputer.text += "1";
            count.inputer.onEndEdit.Invoke(count.inputer.text);
            Assert.Equal(1, count.Count);
            start.transform.Find("Count/Add").GetComponent<ButtonOnLongPress>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Play.Click(start.transform, "Confirm");
            var cultivation = Module<CultivationModule>.Instance;
            Assert.True(cultivation.TryGetCultivationPlan(teacher.Id, out var plan));
            Assert.Equal(CultivationPlanState.cultivating, plan.State);
            Play.PressCancel();
            // the school's money is spent (as BuildModeTests spends it) to less than a round's fee
            var school = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance;
            school.AddMoney(-plan.moneyCost - 1 - school.money, ProjectSchoolNs.SchoolNs.MoneyUseType.other);

            // the days run at the fastest speed: the plan progresses until the round ends and raises her ability; the
            // second round is refused for money, and the finish box tells so in a visible colour
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return !cultivation.IsCultivating(teacher);
            }, 40000));
            Assert.True(staff.GetAbilityValueFromType(StaffAbilityType.ResearchingAbility) >= ability + plan.Widget.growUp - 0.01f);
            Assert.Matches("<color=#[0-9A-F]{6}FF>资金不足无法继续进修</color>", Play.Box("进修完成").InfoMessage.text);
        }

        [Fact]
        public void ATeacherIsSentToTeachingTrainingFromTheTeacherListWithItsGainsShown() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(TrainingFromTheList));

        static void TrainingFromTheList()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            Room(2, 6); // the academic office holds the training places
            var teacher = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2()); // StaffLists hires one
            // the teacher list's training button opens the plans; a free plan's start button opens the start panel
            OpenList("Teachers");
            Play.Click(hud.staffPanel.transform, "Cultivation");
            Play.Frames(2);
            var plans = Assert.IsType<CultivationListPanel>(hud.currentState);
            var row = plans.GetComponentsInChildren<CultivationPlanUI>().First(r => r.GenericData.State == CultivationPlanState.idle);
            Play.Click(row.transform, "Empty/Start");
            Play.Frames(2);
            // its teacher slot opens the select box of teachers, where she is picked
            var start = Assert.IsType<CultivationStartPanel>(hud.currentState);
            Play.Click(start.transform, "Teacher");
            Play.Frames(2);
            OrganizationTests.PickInSelectBox(teacher);
            // her teaching ability, the first, is chosen: its gain is shown in the good colour
            var teaching = start.GetComponentsInChildren<CultivationAbilityElement>().Single(e => e.TypeText.text == TextTable.StaffAbilityTypeDicText(StaffAbilityType.TeachingAbility));
            Assert.True(teaching.Toggle.isOn);
            Assert.Matches("^<color=#[0-9A-F]{6}FF>", teaching.UpTxt.text);
            var staff = (Staff)teacher.Job;
            var ability = staff.GetAbilityValueFromType(StaffAbilityType.TeachingAbility);
            Play.Click(start.transform, "Confirm");
            var cultivation = Module<CultivationModule>.Instance;
            Assert.True(cultivation.TryGetCultivationPlan(teacher.Id, out var plan));
            Assert.Equal(StaffAbilityType.TeachingAbility, plan.type);
            Play.PressCancel();
            // the round ends and raises her teaching, its rise shown over her head by the teaching icon
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return !cultivation.IsCultivating(teacher);
            }, 40000));
            Assert.True(staff.GetAbilityValueFromType(StaffAbilityType.TeachingAbility) > ability);
            var icon = Zennerix.ResourcesLoader.sceneIconConfig.SceneIconElementNameDic["TeachingAbility"].guid;
            Assert.Contains(Module<SceneIconModule>.Instance.groupList, g => g is SceneIconElementGroup s && s.Contents.Length > 0 && s.Contents[0].elementGuid == icon);
        }

        [Fact]
        public void TheClockOpensTheTimetableWithTheClasssDay() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(Timetable));

        static void Timetable()
        {
            Play.NewGame();
            var cls = Play.BuildOrganization(6, 2, 2, 3, 3); // OrganizationPlayTests builds it from the facility tab
            // the HUD's clock opens the data panel on its timetable: a row for the classrooms, with the blocks of today's lessons
            Play.Click(Object.FindObjectOfType<ClockWidgetUI>().transform, "Button");
            Play.Frames(2);
            var hud = UI_Main.Instance;
            Assert.Same(hud.dataPanel, hud.currentState);
            var page = hud.dataPanel.transform.Find("Pages/时间表");
            Assert.True(page.gameObject.activeInHierarchy);
            var row = Assert.Single(page.GetComponentsInChildren<DataScheduleBlock>(), r => r.NameText.text == cls.GetOrganizationTemplateName());
            Assert.NotEmpty(row.RootRect.GetComponentsInChildren<ScheduleEventBlock>());
            // the pin stands at the day's time (from six o'clock) and moves on with it once the clock runs
            var pin = page.GetComponent<SchedulePanel>().timepin;
            var x = pin.localPosition.x;
            Assert.Equal(Mathf.Max(0, Module<TimeModule>.Instance.DayTime - 360) * 1.5f, x);
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return pin.localPosition.x > x;
            }));
        }

        /// <summary>The game paused, the camera panned until the cursor is on the floor where the character stands, a left click.</summary>
        static CharacterInspecterV2 ClickOn(CharacterEntity character)
        {
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Pause");
            var input = Module<MapModule>.Instance.MapInputSubModule;
            var rig = Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Transform;
            for (int i = 0; i < 20; i++)
            {
                var delta = character.Position - input.worldMousePosition;
                if (new Vector2(delta.x, delta.z).magnitude < 0.1f) break;
                rig.position += new Vector3(delta.x, 0, delta.z);
                Play.Frames(30);
            }
            Play.LeftClick();
            return ObjectInspectorPanel.Instance.GetComponentInChildren<CharacterInspecterV2>();
        }

        [Fact]
        public void AStudentInHisClassroomInABuildingIsClickedAndInspected() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(StudentInClassroom));

        static void StudentInClassroom()
        {
            Play.NewGame();
            // a building with a classroom and its class of two (OrganizationPlayTests and CourseTests play them)
            var map = Module<MapModule>.Instance;
            var building = map.BuildingSubModule.CreateBuilding(FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId(), 1);
            map.AddBuildingPoints(building, Enumerable.Range(1, 8).SelectMany(x => Enumerable.Range(1, 8).Select(z => new Vector3Int(x, 0, z))).ToList(), BuildingSubModule.GetBuildingStyleById(1));
            var cls = (Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            map.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var students = new[] { Play.RecruitStudent(), Play.RecruitStudent() };
            Assert.All(students, s => Assert.True(cls.ClassMember.SetupCharacter(s)));
            MissionTests.CloseTheMilestones();
            // the day runs into the afternoon, a student in the classroom
            var time = Module<TimeModule>.Instance;
            CharacterEntity student = null;
            // the student nearest the camera, once he is in the classroom: the other, walking in line with him, would hide his feet
            var view = Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f)).direction;
            Assert.True(Run(() =>
            {
                student = time.DayTime < 13 * 60 + 40 ? null : students.Where(s => s.IsVisible).OrderBy(s => Vector3.Dot(s.Position, view)).Take(1).FirstOrDefault(s => cls.MapFacility.Room.Occupy.Contains(s.GridPosition));
                return student != null;
            }, 20000));
            // the full walls hide his feet behind the room's wall: the wall key half-hides them, and a click at his feet opens his inspector
            UnityEngine.InputSystem.Keyboard.current.Press(UnityEngine.InputSystem.Key.Tab);
            Play.Frames(1);
            UnityEngine.InputSystem.Keyboard.current.Release(UnityEngine.InputSystem.Key.Tab);
            Assert.Equal(WallShowType.halfHide, map.WallSubModule.CurrentType);
            var inspector = ClickOn(student);
            Assert.Same(student, map.MapSelecterSubModule.selectTarget);
            Assert.Same(student, inspector.data);
        }

        /// <summary>Frames at the HUD's fastest speed until done.</summary>
        static bool Run(System.Func<bool> done, int maxFrames)
        {
            var time = Module<TimeModule>.Instance;
            return Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return done();
            }, maxFrames);
        }

        [Fact]
        public void AStudentOfTheLocalSourceIsLivelyAndHisInspectorShowsTheTagAndTheBuffWhileItLastsNotAgainAfterALoad() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(TagsAndBuffs));

        static void TagsAndBuffs()
        {
            Play.NewGame();
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke(); // the user agreement's question (SaveLoadTests)
            var student = Play.RecruitStudent(); // as the recruit page admits him (CharacterTests.Recruit)
            var gate = Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position;
            Assert.True(Run(() => student.IsVisible && Vector3.Distance(student.Position, gate) > 6, 4000));
            // a click on him: his info page shows the source's tag and the excitement it gives him on arrival
            var tags = ClickOn(student).transform.Find("PagePanel/Pages/00_InfoPage/Tags");
            Assert.Contains("活泼", tags.GetComponentsInChildren<CharacterTagBlock>().Select(b => b.TagName.text));
            Assert.Equal(new[] { "兴奋" }, tags.GetComponentsInChildren<CharacterBuffBlock>().Select(b => b.BuffName.text));
            // the buff's row goes once it has run out
            Assert.True(Run(() => student.CharacterInfo.Buffs.Count == 0, 20000));
            Play.Frames(2);
            Assert.True(tags.gameObject.activeInHierarchy);
            Assert.Empty(tags.GetComponentsInChildren<CharacterBuffBlock>(true));
            Assert.Contains(tags.GetComponentsInChildren<CharacterTagBlock>(true), b => b.TagName.text == "活泼");
            // saved and loaded, he keeps the tag, and its excitement, given at his arrival, does not come again; each of the
            // school's people (he, the principal and the assistant) has the tags he had when it was saved
            string Tags() => string.Join(";", Characters.CharacterEntities.Values.OrderBy(c => c.Id).Select(c => c.Id + ":" + string.Join(",", c.CharacterInfo.Tags.Keys.OrderBy(t => t))));
            var tagsSaved = Tags();
            Play.SaveAndLoad();
            Assert.Equal(tagsSaved, Tags());
            var loaded = Characters.GetCharacterEntity(student.Id);
            Assert.Contains(loaded.CharacterInfo.Tags.Values, t => t.Tag.TagNameI18n.Value == "活泼");
            Assert.Empty(loaded.CharacterInfo.Buffs);
        }

        [Fact]
        public void TheSchoolsUniformIsChosenInItsSettingsWornAndKeptAfterALoad() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(Uniform));

        static void Uniform()
        {
            Play.NewGame();
            Object.FindObjectOfType<CommonMessageBox>().CloseButton.onClick.Invoke(); // the user agreement's question (SaveLoadTests)
            var school = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance;
            var student = Play.RecruitStudent();
            // he comes in the default uniform of his sex
            long Suit() => Characters.GetCharacterEntity(student.Id).CharacterInfo.Appearance.Suit;
            Assert.Equal(student.CharacterInfo.Sex == Sex.female ? school.femaleSuitID : school.maleSuitID, Suit());
            Assert.True(CharacterPartSubModule.GetPartGroup(Suit(), out var worn));
            Assert.Equal(2, worn.GetParts().Count);

            // Data → overview → the school's settings: the school uniform (校服) picked for boys and girls, then confirmed
            Play.Click(UI_Main.Instance.transform, "MainUIPanel/SchoolInfoPanel/Data");
            Play.Click(UI_Main.Instance.dataPanel.transform.Find("Pages/概览"), "ModifySchoolInfo");
            var settings = UI_Main.Instance.schoolConfigPanel;
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == settings, 120));
            var click = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
            settings.maleUniformsGroupCtr.toggles[settings.maleUniform.FindIndex(g => g.Id == 5001)].OnPointerClick(click);
            settings.femaleUniformsGroupCtr.toggles[settings.femaleUniform.FindIndex(g => g.Id == 5001)].OnPointerClick(click);
            settings.shcoolNameInputField.text = "星光学园"; // the settings keep no school without a name (MissionTests)
            Play.Click(settings.transform, "Confirm");
            Assert.True(Play.Until(() => !settings.sceneSchool.activeSelf, 120));
            Assert.Equal(5001, Suit());

            // saved from the pause menu and loaded from the main menu (SaveLoadTests): the choice and the uniform he wears are kept
            Play.SaveAndLoad();
            school = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance;
            Assert.Equal(5001, school.maleSuitID);
            Assert.Equal(5001, school.femaleSuitID);
            Assert.Contains(Module<ClothModule>.Instance.unlockSet, g => g.Id == 5001);
            Assert.Equal(5001, Suit());
        }

        [Fact]
        public void ACertificateEarnedByResearchShowsOnTheInspectorOfTheTeacherSelectedBefore() => GameProcess.Run(typeof(PeoplePanelsTests), nameof(Certificate));

        static void Certificate()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var room = Room(3, 2);
            var teacher = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(room.JobSlotDict.Values.First().SetupCharacter(teacher)); // OrganizationPlayTests seats her
            Play.Frames(5);
            // the research panel: the first node researched, and the teacher's row selects her
            Play.ClickTab(hud.MainButtonPanel.transform, "Research");
            Play.Frames(5);
            var stage = hud.technologyPanel.transform.Find("StageGraph/Content");
            Play.Click(Enumerable.Range(0, stage.childCount).Select(stage.GetChild).First(b => b.GetComponent<TechnologyElementUI>().GetDataObject() is Zennerix.School.Subject.TechnologyNode n && n.Id == 2301), "Research");
            hud.technologyPanel.GetComponentsInChildren<ResearchTeacherUIElement>().Single(r => r.GenericData.CharacterEntity == teacher).GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<CharacterInspecterV2>();
            Assert.Same(teacher, inspector.data);
            // her research earns her the researcher's certificate; her inspector's training page lists it
            Assert.True(Run(() => ((Staff)teacher.Job).Certificates.Count > 0, 4000));
            Play.Click(inspector.transform, "PagePanel/Tags/01_CultivationPage");
            Play.Frames(2);
            var certificates = inspector.transform.Find("PagePanel/Pages/01_CultivationPage/Certificates");
            Assert.True(certificates.gameObject.activeInHierarchy);
            Assert.Single(certificates.GetComponentsInChildren<CertificateUIBlock_detail>());
        }
    }
}
