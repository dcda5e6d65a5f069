using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using ZCharacter = Zennerix.CharacterSystem.CharacterEntity;

namespace ProjectSchool.GameTests
{
    public class EventsCityTests
    {
        [Fact]
        public void TheFriendlySchoolTradesWithTheSchool() => GameProcess.Run(typeof(EventsCityTests), nameof(TradeWithTheFriendlySchool));

        static void TradeWithTheFriendlySchool()
        {
            Play.NewGame();
            var school = Module<SchoolModule>.Instance;
            var money = school.money;

            // with dispatch unlocked by its first research node, the HUD's dispatch button opens the city map; the other
            // school's site opens its inspector
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            Play.Frames(2);
            var hud = UI_Main.Instance;
            Play.ClickTab(hud.MainButtonPanel.transform, "Dispatch");
            Play.Frames(5);
            var site = hud.dispatchPanel.maps[0].Targets.Single(t => t.force is FriendlySchool);
            site.building.OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(2);
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<FriendlySchoolInspector>();
            Assert.Same(site.force, inspector.instance.config);
            var relation = inspector.instance.config.Relation;

            // its trade button opens the other school's shop: the school's gold is offered, 1000 picked and the deal confirmed
            Play.Click(inspector.transform, "Buttons/Trade");
            Play.Frames(2);
            var panel = Object.FindObjectOfType<OtherSchoolShopPanel>();
            var gold = panel.OurRoot.GetComponentsInChildren<TradeBlock>().Single(b => b.GenericData is TradableCurrency { type: CurrencyType.Gold });
            gold.agent.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Play.Frames(2);
            Play.Click(Object.FindObjectOfType<CurrencySelecter>().transform, "Apply");
            Play.Frames(2);
            Play.Click(panel.transform, "Deal");
            Play.Frames(2);
            Play.Box(Framework.I18nMgr.GetText("交换确认")).ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);

            Assert.Equal(money - 1000, school.money);
            Assert.Equal(1000, inspector.instance.CurrencyPacket.Gold);
            Assert.True(inspector.instance.config.Relation > relation);
        }

        [Fact]
        public void TheLiveServiceRefusesAnEmptyRoomCode() => GameProcess.Run(typeof(EventsCityTests), nameof(LiveWithNoCode));

        static void LiveWithNoCode()
        {
            var menu = Play.StartToMainMenu();
            Play.Click(menu, "MainMenu/Option");
            Play.Frames(1);
            var window = Object.FindObjectOfType<SettingWindow>().transform;
            window.Find("Tabs/Other").GetComponent<FrameworkNs.UINs.TabTitle>().OnPointerClick(new PointerEventData(EventSystem.current));
            Play.Frames(1);
            // the AcFun service's code field is left empty: its connect finds no room, and the service is stopped again
            var service = window.Find("Pages/Other/LivePanel/Services").GetComponentInChildren<LiveServiceElement>().transform;
            Assert.Equal("", service.Find("Code/Input").GetComponent<TMPro.TMP_InputField>().text);
            Play.Click(service, "Connect");
            Play.Frames(2);
            Assert.Equal(ProjectSchoolNs.LiveNs.LiveServiceState.Unknown, ProjectSchoolNs.LiveNs.LiveManager.Instance.LiveServiceState);
            Assert.Null(ProjectSchoolNs.LiveNs.LiveManager.Instance.ActiveLiveService);
        }

        [Fact]
        public void HoveringADlcShowsItsTipWhileItStaysNotOwned() => GameProcess.Run(typeof(EventsCityTests), nameof(DlcTip));

        static void DlcTip()
        {
            var menu = Play.StartToMainMenu();
            var dlc = Assert.Single(menu.Find("DLCBar").GetComponentsInChildren<DLCElementUI>());
            // the mouse rests on the DLC's entry: its tip shows the name and the poster, and offers no "owned"
            UnityEngine.InputSystem.Mouse.current.WarpCursorPosition(((UnityEngine.RectTransform)dlc.transform).GetWorldRect().center);
            Assert.True(Play.Until(() => Object.FindObjectOfType<DLCTips>(), 120));
            var tips = Object.FindObjectOfType<DLCTips>();
            Assert.Equal("扩展包1", tips.nameText.text);
            Assert.NotNull(tips.post.sprite);
            Assert.False(tips.saleBlock.activeSelf);
            Assert.False(Singleton<ProjectSchoolNs.DLCNs.DLCManager>.Instance.IsHaveDlc(1));
            Assert.True(dlc.transform.Find("Buy").gameObject.activeSelf);
        }

        [Fact]
        public void GreetingsComeOneAfterAnotherWithTwoStudentsAndABalloon() => GameProcess.Run(typeof(EventsCityTests), nameof(Greetings));

        static void Greetings()
        {
            Play.NewGame();
            // three students come to school
            for (int i = 0; i < 3; i++) Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            var circles = Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance;
            var played = new System.Collections.Generic.List<(EventCircle.EventCircleInstanceV2 circle, ZCharacter[] actors)>();
            var stopped = new System.Collections.Generic.List<EventCircle.EventCircleInstanceV2>();
            circles.OnEventCirclePlay += c => played.Add((c, c.Actors.SelectMany(a => a.agentCharacterList.Keys).ToArray()));
            circles.OnEventCircleStop += c => stopped.Add(c);
            var log = new System.IO.StringWriter();
            var stderr = System.Console.Error;
            System.Console.SetError(log);

            // a bench is put down; with the clock at ×4 its tick brings greeting after greeting, each with its balloon
            Play.BuildFurniture(2401, new UnityEngine.Vector3Int(6, 0, 6));
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            var balloon = false;
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                balloon |= played.Any(p => p.circle && p.circle.balloon);
                return stopped.Count >= 3;
            }, 3000));
            System.Console.SetError(stderr);
            Assert.True(balloon);
            // each greeting is between two students, and each ends with its stop; none opens its mission twice
            Assert.All(played, p => Assert.Equal(2, p.actors.Distinct().Count()));
            Assert.Equal(played.Take(3).Select(p => p.circle), stopped.Take(3));
            GameProcess.AssertNoErrors(log.ToString());
        }

        [Fact]
        public void StudentsTalkAtAWaterDispenserWithTheirBalloons() => GameProcess.Run(typeof(EventsCityTests), nameof(Talk));

        static void Talk()
        {
            Play.NewGame();
            for (int i = 0; i < 3; i++) Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            // a water dispenser is put down; with the clock at ×4 its tick brings two students together to talk, each talk
            // with a talk balloon over each of the two saying a line of the script it drew from the talk pool (the default
            // talk's, the reputation's rank's or the season's, which the draws by this spot often give); five talks are checked
            Play.BuildFurniture(3302, new UnityEngine.Vector3Int(10, 0, 6));
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            var played = new System.Collections.Generic.List<EventCircle.EventCircleInstanceV2>();
            Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance.OnEventCirclePlay += played.Add;
            var talks = 0;
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                var balloons = Object.FindObjectsOfType<TalkBalloon>();
                foreach (var talk in played)
                {
                    Assert.True(talk.porperty.TryGetPorpertyValue("剧本", out ProjectSchoolNs.DialogueNs.DialogueConfig script));
                    var lines = script.DialogueChapters.SelectMany(c => c.DialogueBlocks).Select(b => b.GetDialogue()).ToArray();
                    Assert.All(talk.Actors.SelectMany(a => a.agentCharacterList.Keys), speaker => Assert.Contains(balloons, b => b.target == speaker && lines.Contains(b.text.text)));
                }
                talks += played.Count;
                played.Clear();
                return talks >= 5;
            }, 3000));
        }

        [Fact]
        public void AStudentPetitionsAndThePrincipalAnswersFromItsBalloon() => GameProcess.Run(typeof(EventsCityTests), nameof(Petition));

        static void Petition()
        {
            Play.NewGame();
            for (int i = 0; i < 2; i++) Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            var missions = Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance;
            // at nine the school has no student council yet: a student petitions for one, a balloon over the student
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            MessageBalloon balloon = null;
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                balloon = Object.FindObjectsOfType<MessageBalloon>().FirstOrDefault();
                return balloon;
            }, 3000));
            Assert.True(missions.IsOpenedOrActivedMissionById(1101));
            Play.Click(timeControl, "Pause");
            // the principal answers it with a click on the balloon: the petition's box names the council's room, agreed to the
            // reward shows the notebook, and with the reward taken the petition's mission is completed and the notebook is in
            // the school's bag
            balloon.button.onClick.Invoke();
            Play.Frames(2);
            Play.Box("社团活动室").ButtonRoot.GetComponentInChildren<Button>().onClick.Invoke();
            Play.Frames(2);
            var reward = Object.FindObjectOfType<CommonRewardPanel>();
            Assert.Equal("请愿通过了！", reward.title.text);
            Play.Click(reward.transform, "Apply");
            Play.Frames(2);
            Assert.True(missions.IsCompletedMission(1101));
            Assert.Contains(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template.Id == 1);
        }

        [Fact]
        public void APetitionLeftUnansweredEndsWithoutItsReward() => GameProcess.Run(typeof(EventsCityTests), nameof(IgnoredPetition));

        static void IgnoredPetition()
        {
            Play.NewGame();
            for (int i = 0; i < 2; i++) Play.RecruitStudent();
            MissionTests.CloseTheMilestones();
            var missions = Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance;
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                return Object.FindObjectsOfType<MessageBalloon>().Any();
            }, 3000));
            // nobody clicks the balloon: it goes, and once its time is out the petition ends, leaves the opened missions (none
            // of 1101 is left to be saved or found by its id) with no reward and nothing in the bag
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                return !missions.IsOpenedOrActivedMissionById(1101);
            }, 6000));
            Play.Frames(2);
            Assert.Null(Object.FindObjectOfType<CommonRewardPanel>());
            Assert.False(missions.IsCompletedMission(1101));
            Assert.DoesNotContain(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template.Id == 1);
        }
    }
}
