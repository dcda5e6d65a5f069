using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OutsideBlock;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ProjectSchool.GameTests
{
    public class CityTests
    {
        [Fact]
        public void ALeasedPlotIsAuctionedToItsEnd() => GameProcess.Run(typeof(CityTests), nameof(Auction));

        [Fact]
        public void APlotWhoseAuctionTheSchoolGivesUpGoesToTheRival() => GameProcess.Run(typeof(CityTests), nameof(AuctionGivenUp));

        [Fact]
        public void ASecurityProblemComesAndIsInvestigatedAndReported() => GameProcess.Run(typeof(CityTests), nameof(SecurityProblem));

        /// <summary>The clock runs until the day starts and the city's plots open; a click on the plot at the cell opens its inspector.</summary>
        static OutsideBlockInspector InspectPlot(OutsideBlock block, Vector3Int cell)
        {
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Play.Click(timeControl, "Speed1");
            Assert.True(Play.Until(() => block.isUnlock));
            Play.Click(timeControl, "Pause");
            Play.PointAt(cell);
            Mouse.current.leftButton.Press();
            Play.Frames(2);
            Mouse.current.leftButton.Release();
            Play.Frames(2);
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            Assert.Same(block, ObjectInspectorPanel.Instance.lastTarget);
            return ObjectInspectorPanel.Instance.GetComponentInChildren<OutsideBlockInspector>();
        }

        static void ClickFirstButton(CommonMessageBox box)
        {
            box.ButtonRoot.GetComponentsInChildren<CommonButton>()[0].GetComponent<Button>().onClick.Invoke();
            Play.Frames(2);
        }

        static void Auction()
        {
            Play.NewGame();
            var block = Module<MapModule>.Instance.OutSideBlockSubModule.blocks[0];
            Assert.Same(Module<MapModule>.Instance.OutSideBlockSubModule.config.AucitionContent, block.currentContent);

            // the plot's inspector offers its auction; the player starts it and bids 2000 in each of the three rounds
            var inspector = InspectPlot(block, new Vector3Int(20, 0, 4));
            inspector.buttonGroup.GetComponentInChildren<AucitionBlockWidgetUI>().OpenAuctionPanelBtn.onClick.Invoke();
            Play.Frames(2);
            var panel = Object.FindObjectOfType<AucitionPanel>().transform;
            Play.Click(panel, "StartPage/Start");
            for (int round = 0; round < 3; round++)
            {
                panel.Find("RoundPage/Input/Price").GetComponent<TMPro.TMP_InputField>().text = "2000";
                Play.Click(panel, "RoundPage/Buttons/Apply");
                // the round's bids are listed, the rival's and the school's, and the next step is offered
                Assert.Equal(2, panel.Find("RoundPage/PriceList").childCount);
                // ranked from 1, the highest bid first
                Assert.Equal(new[] { "1", "2" }, panel.Find("RoundPage/PriceList").GetComponentsInChildren<AucitionRankElement>().Select(r => r.transform.Find("Rank").GetComponent<TMPro.TextMeshProUGUI>().text));
                Assert.True(panel.Find("RoundPage/Next").gameObject.activeSelf);
                Play.Click(panel, "RoundPage/Next/NextStep");
            }

            // won, the plot is the school's for the lease: it picks what to build there, and the building starts
            ClickFirstButton(Play.Box(Framework.I18nMgr.GetText("恭喜！竞标成功")));
            var farm = Module<MapModule>.Instance.OutSideBlockSubModule.config.schoolBuildContent[0];
            var selection = panel.GetComponentsInChildren<AucitionBuildSelection>().Single();
            selection.button.onClick.Invoke();
            ClickFirstButton(Play.Box(block.blockName.GetText()));
            Assert.Same(farm, block.currentContent);
            Assert.Equal(OutsideBlock.BlockState.building, block.state);
        }

        static void AuctionGivenUp()
        {
            Play.NewGame();
            var block = Module<MapModule>.Instance.OutSideBlockSubModule.blocks[0];
            var inspector = InspectPlot(block, new Vector3Int(20, 0, 4));
            inspector.buttonGroup.GetComponentInChildren<AucitionBlockWidgetUI>().OpenAuctionPanelBtn.onClick.Invoke();
            Play.Frames(2);
            var panel = Object.FindObjectOfType<AucitionPanel>().transform;
            Play.Click(panel, "StartPage/Start");
            // the school leads the first round with 2000, then gives up in the second: the rival wins the plot
            panel.Find("RoundPage/Input/Price").GetComponent<TMPro.TMP_InputField>().text = "2000";
            Play.Click(panel, "RoundPage/Buttons/Apply");
            Play.Click(panel, "RoundPage/Next/NextStep");
            Play.Click(panel, "RoundPage/Buttons/Cancel");
            ClickFirstButton(Play.Box(Framework.I18nMgr.GetText("要放弃竞拍吗")));
            ClickFirstButton(Play.Box(Framework.I18nMgr.GetText("可惜...竞标失败")));
            Assert.NotSame(Module<MapModule>.Instance.OutSideBlockSubModule.config.AucitionContent, block.currentContent);
        }

        static void SecurityProblem()
        {
            Play.NewGame();
            var outside = Module<MapModule>.Instance.OutSideBlockSubModule;
            var block = outside.blocks[1];
            var characters = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance;
            var staff = characters.teacherRecruitSubModule.RecruitStaff(characters.CharacterGeneratorConfig.GenerateTeacherV2());

            // the days run: the street's next content is a black market, built and opened with its security problem
            var timeControl = UI_Main.Instance.uiMainPanel.transform.Find("TimeControl");
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed4");
                return block.state == OutsideBlock.BlockState.keeping && block.effect.FirstOrDefault() is SecurityProblems;
            }, 5000));
            var problem = (SecurityProblems)block.effect[0];

            // its inspector sends a member of staff to gather evidence
            var inspector = InspectPlot(block, new Vector3Int(20, 0, 11));
            var widget = inspector.buttonGroup.GetComponentInChildren<SecurityProblemsWidgetUI>();
            Assert.False(widget.InformBtn.interactable);
            widget.EvidenceBtn.onClick.Invoke();
            Play.Frames(2);
            var evidencePanel = Object.FindObjectOfType<EvidencePanel>().transform;
            Play.Click(evidencePanel, "CharacterSlot/Panel");
            Play.Frames(2);
            OrganizationTests.PickInSelectBox(staff);
            Play.Click(evidencePanel, "Evidence");
            Assert.Equal(SecurityProblems.State.evidencing, problem.state);
            Assert.Contains(staff, problem.EvidenceMember.value);

            // with the evidence gathered the report is open: the police search the plot, and it is sealed and leased again
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed1");
                return problem.state == SecurityProblems.State.idle;
            }, 5000));
            Assert.True(widget.InformBtn.interactable);
            widget.InformBtn.onClick.Invoke();
            Assert.True(Play.Until(() =>
            {
                Play.Click(timeControl, "Speed1");
                return block.currentContent == outside.config.AucitionContent;
            }, 5000));
            Play.Box(Framework.I18nMgr.GetText("举报成功"));
        }
    }
}
