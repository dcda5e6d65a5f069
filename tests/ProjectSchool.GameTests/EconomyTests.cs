using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DataNs;
using ProjectSchoolNs.LoansNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.InputSystem;
using Zennerix.CharacterSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace ProjectSchool.GameTests
{
    public class EconomyTests
    {
        [Fact]
        public void TheFinanceTabShowsTheLedgerAndALoanIsTakenRepaidAndPaidOff() => GameProcess.Run(typeof(EconomyTests), nameof(FinanceAndLoans));

        // The HUD's data button, then the data panel's "财务" tab: the cash flow by group and the week's rows; a loan taken
        // there is repaid at the day's end and paid off with the block's button.
        static void FinanceAndLoans()
        {
            Play.NewGame();
            var school = Module<SchoolModule>.Instance;
            var page = OpenFinanceTab();
            Assert.False(string.IsNullOrEmpty(page.Find("Time").GetComponent<TextMeshProUGUI>().text));
            Assert.True(page.Find("CashFlow/Content").childCount > 0);

            var block = page.Find("Loans").GetChild(0);
            var plan = Module<LoansModule>.Instance.LoansPlanInfos[1];
            Assert.Equal($"￥{plan.Plan.MoneyPerDay}/天，共{plan.Plan.weekCount * 5}天", block.Find("PerDay").GetComponent<TMP_Text>().text);
            var money = school.money;
            Play.Click(block, "GetLoan");
            Assert.True(plan.AlreadyBorrowed);
            Assert.Equal(money + plan.Plan.Count, school.money);
            Assert.EndsWith($"借款：</color>已到账￥{plan.Plan.Count}", UnityEngine.Object.FindObjectsOfType<CommonSoftMessageBoxV2>().Last().InfoMessage.text);
            Assert.Equal("已还0天", block.Find("Repaid").GetComponent<TMP_Text>().text);
            Assert.Equal(plan.Plan.Count, Module<DataModule>.Instance.today.totalIn);
            // today's row opens the day's ledger: the loan in its group
            Play.Click(page, $"Week/Day{Module<TimeModule>.Instance.Day}/Detail");
            Assert.True(page.Find("DailyDetail").gameObject.activeSelf);
            Assert.Equal($"+{plan.Plan.Count}", page.Find("DailyDetail/TotalNet/Income").GetComponent<TextMeshProUGUI>().text);
            Assert.True(page.Find("DailyDetail/List/Content").childCount > 0);

            Assert.True(RunToDayEnd(), $"{Module<TimeModule>.Instance.GameDateTime}");
            Assert.Equal(1, plan.DaysOfRepayment);
            Assert.Equal(plan.Plan.MoneyPerDay, plan.RepaymentAmount);

            Assert.True(block.Find("PayNow").gameObject.activeSelf);
            Play.Click(block, "PayNow");
            Assert.False(plan.AlreadyBorrowed);
            Assert.True(block.Find("GetLoan").gameObject.activeSelf);
        }

        [Fact]
        public void ALockedLoanIsNotTakenByAClickOnItsButton() => GameProcess.Run(typeof(EconomyTests), nameof(LockedLoan));

        // At school level 1 the large loan (level 2) shows its lock over the block, with the level it waits for: the player's
        // click where its button is lands on the lock and borrows nothing.
        static void LockedLoan()
        {
            Play.NewGame();
            var school = Module<SchoolModule>.Instance;
            var page = OpenFinanceTab();
            var loans = Module<LoansModule>.Instance.LoansPlanInfos;
            var large = page.Find("Loans").GetChild(1);
            Assert.Equal(1, school.schoolLv);
            Assert.True(large.Find("Lock").gameObject.activeSelf);
            Assert.Equal($"等级{loans[2].Plan.unlockLv}解锁", large.Find("Lock/LvNeeded").GetComponent<TMP_Text>().text);
            var money = school.money;
            ClickWhere(large.Find("GetLoan"));
            Assert.False(loans[2].AlreadyBorrowed);
            Assert.Equal(money, school.money);
        }

        // a left click at the middle of that UI object, taken by the topmost object the UI's raycasters hit there
        static void ClickWhere(Transform target)
        {
            var corners = new Vector3[4];
            ((RectTransform)target).GetWorldCorners(corners);
            var click = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = (corners[0] + corners[2]) / 2, button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
            var hits = new List<UnityEngine.EventSystems.RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(click, hits);
            Assert.NotEmpty(hits);
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(hits[0].gameObject, click, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Play.Frames(1);
        }

        [Fact]
        public void TheOverviewTabShowsTheSchoolsFigures() => GameProcess.Run(typeof(EconomyTests), nameof(Overview));

        // The HUD's data button opens the data panel on its overview: the school's money, people and rank.
        static void Overview()
        {
            Play.NewGame();
            Play.Click(UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.UINs.SchoolInfoPanel>().transform, "Data");
            var page = UI_Main.Instance.dataPanel.transform.Find("Pages/概览");
            Play.Frames(2);
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Equal("￥" + Module<SchoolModule>.Instance.money.ToString("0"), page.Find("Money").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.studentList.Count.ToString(), page.Find("StudentCount").GetComponent<TextMeshProUGUI>().text);
            Assert.True(page.Find("Rank").childCount > 0);
        }

        [Fact]
        public void TheScoreTabShowsTheSchoolScoreAgainstTheNextLevel() => GameProcess.Run(typeof(EconomyTests), nameof(Score));

        // The HUD's school button opens the data panel on its score tab: the score out of the level's threshold.
        static void Score()
        {
            Play.NewGame();
            Play.Click(UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.UINs.SchoolInfoPanel>().transform, "School");
            var page = UI_Main.Instance.dataPanel.transform.Find("Pages/成绩");
            Play.Frames(2);
            Assert.True(page.gameObject.activeInHierarchy);
            var score = Module<ProjectSchoolNs.SchoolScoreNs.SchoolScoreModule>.Instance.GetTotalScore();
            Assert.Equal(1, Module<SchoolModule>.Instance.schoolLv);
            Assert.Equal($"{score}/1000", page.Find("Score").GetComponent<TextMeshProUGUI>().text);
            Assert.True(page.Find("LevelSlider").GetComponent<UnityEngine.UI.Slider>().value < 1);

            // the graduation tab: no class has graduated yet
            UI_Main.Instance.dataPanel.transform.Find("Tabs/毕业").GetComponent<TabTitle>().OnPointerClick(null);
            var graduation = UI_Main.Instance.dataPanel.transform.Find("Pages/毕业");
            Assert.True(graduation.gameObject.activeInHierarchy);
            Assert.True(graduation.Find("Empty").gameObject.activeSelf);
            Assert.Equal("0", graduation.Find("Counts/Difficulty1").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void AResearcherEarnsACertificateShownInTheInspector() => GameProcess.Run(typeof(EconomyTests), nameof(Certificate));

        // A teacher in a research room's job slot researches the first node from the HUD's research panel; the research
        // fills the researcher certificate, and the teacher's inspector lists it on its cultivation page.
        static void Certificate()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var teacher = BuildResearchRoomWithATeacher();
            var staff = (Staff)teacher.CharacterInfo.Job;
            Assert.False(staff.Certificates.ContainsKey(2311));
            Play.Frames(5);
            hud.MainButtonPanel.transform.Find("Research").GetComponent<TabTitle>().OnPointerClick(null);
            Play.Frames(5);
            var stage = hud.technologyPanel.transform.Find("StageGraph/Content");
            var node = Enumerable.Range(0, stage.childCount).Select(stage.GetChild)
                .First(b => b.GetComponent<TechnologyElementUI>().GetDataObject() is Zennerix.School.Subject.TechnologyNode n && n.Id == 2301);
            Play.Click(node, "Research");
            Keyboard.current.Press(Key.Escape);
            Play.Frames(1);
            Keyboard.current.Release(Key.Escape);
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return staff.Certificates.TryGetValue(2311, out var c) && c.State == ProjectSchoolNs.CertificateNs.CertificateState.Unlock;
            }, 40000));

            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(teacher); // a click on the teacher
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<CharacterInspecterV2>().transform;
            Play.Click(inspector, "PagePanel/Tags/01_CultivationPage");
            var list = inspector.Find("PagePanel/Pages/01_CultivationPage/Certificates");
            Assert.True(list.gameObject.activeInHierarchy);
            var block = Assert.Single(list.Find("Content/List").GetComponentsInChildren<CertificateUIBlock_detail>());
            Assert.Equal("研究员证书", block.transform.Find("Name").GetComponent<TextMeshProUGUI>().text);
            Assert.False(list.Find("Null").gameObject.activeSelf);
        }

        [Fact]
        public void AnInvestmentIsBoughtFromItsPlotOnTheMap() => GameProcess.Run(typeof(EconomyTests), nameof(Investment));

        // The plot's title beside the school selects it; its inspector's button asks, and "投资" pays the next level's cost
        // into the day's ledger and raises the plot's level.
        static void Investment()
        {
            Play.NewGame();
            var school = Module<SchoolModule>.Instance;
            var block = Assert.Single(Module<ProjectSchoolNs.OtherForcesNs.OtherForcesModule>.Instance.investmentBlocks.Values);
            var product = block.investmentProduct;
            Assert.Equal(0, product.CurrentLevel);
            Play.Click(UI_Main.Instance.FacilityUIRoot.GetComponentInChildren<InvestmentProductTitle>().transform, "Button");
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.OtherForcesNs.InvestmentProductInspector>().transform;
            Assert.Equal("1000￥", inspector.Find("LevelUpData/Cost").GetComponent<TextMeshProUGUI>().text);

            var money = school.money;
            var spent = Module<DataModule>.Instance.today.totalOut;
            Play.Click(inspector, "Investment");
            Play.Frames(1);
            ClickBoxButton("投资");
            Assert.Equal(1, product.CurrentLevel);
            Assert.Equal(money - 1000, school.money);
            Assert.Equal(spent - 1000, Module<DataModule>.Instance.today.totalOut);
            Assert.True(block.LevelDisplay[1].activeSelf && !block.LevelDisplay[0].activeSelf);
            Assert.True(inspector.Find("MaxLevel").gameObject.activeSelf);
        }

        [Fact]
        public void AStoreSellsItsStockToAStudent() => GameProcess.Run(typeof(EconomyTests), nameof(Store));

        // A store room with its desk and a counter, stocked with its default item: a student nearby is drawn to the counter,
        // buys, and the sale's price goes to the school.
        static void Store()
        {
            Play.NewGame();
            var organization = BuildRoom(4, new Vector3Int(2, 0, 2), 2, 5);
            var module = organization.modules.OfType<Zennerix.OrganizationSystem.SchoolStoreModule>().Single();
            var bread = module.slots[0].item;
            Assert.Equal("Bread", bread.name);
            var characters = Module<CharacterModule>.Instance;
            var student = characters.StudentRecruitSubModule.RecruitStudent(characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));
            var school = Module<SchoolModule>.Instance;
            var sales = 0;
            school.onMoneyChange += (count, type) => { if (type == ProjectSchoolNs.SchoolNs.MoneyUseType.Sales) sales += count; };
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Normal)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed1");
                return student.BagItem.Any(i => i.template == bread);
            }, 20000));
            Assert.True(sales > 0);
            Assert.Equal(1, Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.QuantityPurchasedToday[bread.Id]);
        }

        [Fact]
        public void ARivalSchoolsMailIsReadFromItsReminder() => GameProcess.Run(typeof(EconomyTests), nameof(RivalMail));

        // As the clock runs the rival school writes; its reminder sits on the HUD, and a click on it opens the letter in the
        // rival school's message box, takes it out of the mailbox and the reminder off the HUD.
        static void RivalMail()
        {
            Play.NewGame();
            var forces = Module<ProjectSchoolNs.OtherForcesNs.OtherForcesModule>.Instance;
            var time = Module<TimeModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Normal)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed1");
                return forces.FriendlySchoolMailReminders.Count > 0;
            }, 20000));
            var (mailId, reminder) = forces.FriendlySchoolMailReminders.Single();
            Assert.Same(ReminderUIPanel.Instance.Root, reminder.transform.parent);
            Assert.True(Module<ProjectSchoolNs.MailNs.MailModule>.Instance.TryGetMail(mailId, out ProjectSchoolNs.OtherForcesNs.FriendlySchoolMail mail));

            reminder.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Play.Frames(1);
            var box = UnityEngine.Object.FindObjectOfType<FriendlySchoolMailMessage>();
            // the school has gone ahead of the rival since the start: its letter is the rank letter for a rival left behind
            Assert.Equal("贵校这次领先了，我校不会认输。", box.transform.Find("Info").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("来自对手学校", box.transform.Find("School/Name").GetComponent<TextMeshProUGUI>().text);
            Assert.False(Module<ProjectSchoolNs.MailNs.MailModule>.Instance.TryGetMail(mailId, out ProjectSchoolNs.OtherForcesNs.FriendlySchoolMail _));
            Assert.Empty(forces.FriendlySchoolMailReminders);
            // the reminder slides out and is gone from the HUD
            Assert.True(Play.Until(() => !reminder, 120));
        }

        [Fact]
        public void AClassGraduatesAtTheYearsExamAndTheSchoolLevelRises() => GameProcess.Run(typeof(EconomyTests), nameof(Graduation));

        // A third-year class sits the exam that closes the school's year: its three students graduate, the graduation challenge
        // completes once for each, and its reward lifts the school's score past the second level's threshold too; the next
        // morning its graduates pose for the graduation photo.
        static void Graduation()
        {
            Play.NewGame();
            var characters = Module<CharacterModule>.Instance;
            var cls = (Class)Play.BuildOrganization(6, 2, 2, 3, 3);
            cls.ChangeGrade(3);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(3, 0, 3), default, Vector3.one);
            var students = Enumerable.Range(0, 3).Select(i => characters.StudentRecruitSubModule.RecruitStudent(characters.CharacterGeneratorConfig.GenerateStudentV2(null, 3, Module<StudentSourcesModule>.Instance.localStudentSource, false))).ToArray();
            Assert.All(students, s => Assert.True(cls.ClassMember.SetupCharacter(s)));
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage

            // the exam: its mini-game started and ended through its boxes, the result panel and the sources' summary closed
            var time = Module<TimeModule>.Instance;
            var game = Module<ProjectSchoolNs.ExamNs.ExaminationMiniGameModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                Play.AnswerQuakeRating();
                if (!game.panel && time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return game.panel;
            }, 100000), $"{time.GameDateTime}");
            Play.Box("学生们开始考试了").ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
            Assert.True(Play.Until(() => !game.isOnExam, 2000));
            ClickBoxButton("考试结束", 0);
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<ExamPerformancePanel>(), 600));
            Play.Click(UnityEngine.Object.FindObjectOfType<ExamPerformancePanel>().transform, "Close");
            Play.Frames(1);
            Play.Click(UnityEngine.Object.FindObjectOfType<StudentSourceSummaryPanel>().transform, "Confirm");

            var statistics = Module<ProjectSchoolNs.StatisticsNs.StatisticsModule>.Instance;
            Assert.True(Play.Until(() => statistics.graduatesCount == 3, 600));
            Assert.All(students, s => Assert.DoesNotContain(s, characters.StudentSubModule.studentList));
            Assert.Equal(3, characters.StudentSubModule.GraduateAppearanceList.Count);

            // the graduation challenge's reward, once for each graduate, raises the school's score past the next two levels
            var challenges = Module<ProjectSchoolNs.ChallengeNs.ChallengeModule>.Instance;
            Assert.True(challenges.TryGetChallengeInfo(2003, out var graduate));
            Assert.True(graduate.IsCompleted);
            var school = Module<SchoolModule>.Instance;
            Assert.Equal(1, school.schoolLv);
            var lessons = Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance;
            Assert.False(lessons.CheckCourseIsUnlock(1102));
            Assert.DoesNotContain(school.GetUnlockFurnitures(), f => f.Id == 4);
            Assert.DoesNotContain(8L, Module<OrganizationModule>.Instance.UnlockOrganizationIds);
            var funds = new List<int>();
            school.onMoneyChange += (count, use) => { if (use == MoneyUseType.bonus) funds.Add(count); };
            // the HUD's level button opens the milestones; the graduation challenge's Receive, pressed once the panel takes
            // input, plays the exp bar and the level-ups, then the panel takes input again and closes
            if (!(UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel))
                Play.Click(UI_Main.Instance.transform, "MainUIPanel/SchoolInfoPanel/Level");
            Assert.True(Play.Until(() => UI_Main.Instance.currentState is ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel, 30));
            var milestones = (ProjectSchoolNs.UINs.ChallengeNs.MileStonePanel)UI_Main.Instance.currentState;
            var input = milestones.GetComponent<CanvasGroup>();
            Assert.True(Play.Until(() => input.interactable, 600));
            Play.ClickTab(milestones.transform, "Tabs/Level");
            Play.Frames(1);
            Play.Click(milestones.DynamicChallengeRoot.GetComponentsInChildren<ProjectSchoolNs.UINs.ChallengeNs.ChallengeElementUI>().Single(e => e.Info == graduate).transform, "Receive");
            Assert.False(input.interactable);
            Assert.True(Play.Until(() => input.interactable, 3000));
            Assert.Equal(3, school.schoolLv);
            Play.Click(milestones.transform, "Close");
            Play.Frames(2);
            // each level's row pays its fund and its unlocks open the second-level courses, then the basketball court and the
            // two clubs' rooms
            Assert.Equal(new[] { 2000 + 5000 }, funds);
            Assert.True(lessons.CheckCourseIsUnlock(1102) && lessons.CheckCourseIsUnlock(1202));
            Assert.Contains(school.GetUnlockFurnitures(), f => f.Id == 4);
            Assert.Contains(8L, Module<OrganizationModule>.Instance.UnlockOrganizationIds);
            Assert.Contains(9L, Module<OrganizationModule>.Instance.UnlockOrganizationIds);

            // the next morning the graduates pose for their photo outside the school: the shot is taken in its panel, kept in
            // the album, and the panel closes with the scene
            var album = Module<ProjectSchoolNs.AlbumNs.AlbumModule>.Instance;
            Assert.True(Play.Until(() =>
            {
                if (!album.currentCS && time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                    Play.Click(UI_Main.Instance.uiMainPanel.transform, "TimeControl/Speed4");
                return UnityEngine.Object.FindObjectOfType<GraduationPhotoPanel>();
            }, 20000), $"{time.GameDateTime}");
            var photo = UnityEngine.Object.FindObjectOfType<GraduationPhotoPanel>().transform;
            Play.Click(photo, "Select/TakePicture");
            Play.Frames(2);
            Assert.True(photo.Find("Mask").gameObject.activeSelf);
            // reset, the shot taken again shows its photo
            Play.Click(photo, "Mask/Reset");
            Play.Frames(1);
            Assert.False(photo.Find("Mask").gameObject.activeSelf);
            Play.Click(photo, "Select/TakePicture");
            Play.Frames(2);
            Assert.True(photo.Find("Mask/Photo").gameObject.activeInHierarchy);
            Play.Click(photo, "Mask/Finish");
            Play.Frames(1);
            Assert.False(photo.gameObject.activeSelf);
            Assert.False(album.currentCS);
            Assert.Single(album.GraduationPhoto);
            Assert.Empty(characters.StudentSubModule.GraduateAppearanceList);

            // the HUD's data button opens the school's records, whose album tab shows the term's photo
            Play.Click(UnityEngine.Object.FindObjectOfType<SchoolInfoPanel>().transform, "Data");
            Play.Frames(2);
            Play.ClickTab(UI_Main.Instance.dataPanel.transform, "Tabs/相册");
            var page = UI_Main.Instance.dataPanel.transform.Find("Pages/相册/Page");
            Assert.True(page.gameObject.activeInHierarchy);
            Assert.Equal($"{school.SchoolName}第{album.GraduationPhoto[0].Term}届 毕业留影", page.Find("Title").GetComponent<TextMeshProUGUI>().text);
            var shower = page.Find("Photo").GetComponent<UnityEngine.UI.RawImage>();
            Assert.True(Play.Until(() => shower.texture != album.EmptyTexture, 600));
            // opened again, the album lists one title for its one photo, and that title is the one selected
            Play.ClickTab(UI_Main.Instance.dataPanel.transform, "Tabs/概览");
            Play.ClickTab(UI_Main.Instance.dataPanel.transform, "Tabs/相册");
            Play.Frames(1);
            var titles = UI_Main.Instance.dataPanel.transform.Find("Pages/相册/Graduation").GetComponent<TabControl>();
            var title = Assert.Single(titles.TabTitles);
            Assert.True(title && title == titles.GetCurrentSelectTab());
        }

        // a room of that organization template dragged out with the organization builder, with those furniture placed in it
        static Organization BuildRoom(long templateId, Vector3Int corner, params long[] furniture)
        {
            var map = Module<MapModule>.Instance;
            var organization = Play.BuildOrganization(templateId, corner.x, corner.z, 2, 2);
            for (int i = 0; i < furniture.Length; i++)
            {
                map.MapFurnitureSubModule.CreateNewFurniture(furniture[i], corner + new Vector3Int(i, 0, 0), default, Vector3.one);
            }
            Assert.True(Play.Until(() => organization.isEnable, 120));
            return organization;
        }

        // a research room dragged out with the organization builder, its desk placed and a new teacher in its job slot
        static CharacterEntity BuildResearchRoomWithATeacher()
        {
            var organization = Play.BuildOrganization(3, 2, 2, 2, 2);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(2, 0, 2), default, Vector3.one);
            Assert.True(Play.Until(() => organization.isEnable, 120));
            var characters = Module<CharacterModule>.Instance;
            var teacher = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());
            Assert.True(organization.JobSlotDict.Values.First().SetupCharacter(teacher));
            return teacher;
        }

        // the button at that index on the shown message box of that title
        static void ClickBoxButton(string title, int index) => UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().First(b => b.Title.text == title)
            .ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[index].onClick.Invoke();

        // the button of that text on a shown message box
        static void ClickBoxButton(string text) => UnityEngine.Object.FindObjectsOfType<CommonMessageBox>().SelectMany(b => b.ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>())
            .First(b => b.GetComponentInChildren<TMP_Text>().text == text).onClick.Invoke();

        static Transform OpenFinanceTab()
        {
            Play.Click(UnityEngine.Object.FindObjectOfType<ProjectSchoolNs.UINs.SchoolInfoPanel>().transform, "Data");
            var dataPanel = UI_Main.Instance.dataPanel;
            Assert.True(dataPanel.isOpen);
            dataPanel.transform.Find("Tabs/财务").GetComponent<TabTitle>().OnPointerClick(null);
            var page = dataPanel.transform.Find("Pages/财务");
            Assert.True(page.gameObject.activeInHierarchy);
            return page;
        }

        // The clock at the HUD's fastest speed until the school day ends.
        static bool RunToDayEnd()
        {
            var time = Module<TimeModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            var ended = false;
            time.OnGameDayEnd += day => ended = true;
            return Play.Until(() =>
            {
                if (time.SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                {
                    Play.Click(timeControl, "Speed4");
                }
                return ended;
            }, 40000);
        }
    }
}
