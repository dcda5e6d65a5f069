using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.DispatchNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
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
        // a room of the template dragged out with the organization builder, its desk placed and a teacher in its first job slot
        static Organization BuildRoom(long templateId, int at)
        {
            var organization = Play.BuildOrganization(templateId, at, 2, 2, 2);
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(2, new Vector3Int(at, 0, 2), default, Vector3.one);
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
            Play.ClickTab(hud.MainButtonPanel.transform, "Research");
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
            Play.PressCancel();
            Assert.Null(hud.currentState);
            var time = Module<TimeModule>.Instance;
            var start = time.GameTimeSpan.TotalMinutes;
            Play.Until(() =>
            {
                Play.ApproveARaise();
                Play.RunFastStep();
                return technology.CheckIsResearched(2301);
            }, 40000);
            Assert.True(technology.CheckIsResearched(2301));
            // its cost (10 points) takes hours of the day's research blocks at the room's ability: done later than it started
            Assert.True(time.GameTimeSpan.TotalMinutes > start);
            Assert.NotNull(Object.FindObjectOfType<TechnologyUnlockMessageBox>());
            // the next node, whose parent it is, can now be researched
            Assert.True(technology.IsUnlocked(technology.GetTechnologyItemInfo(2302).Data));
            // the first node also unlocks dispatch (its unlock content): the HUD shows the dispatch button
            Assert.True(hud.MainButtonPanel.transform.Find("Dispatch").gameObject.activeSelf);
        }

        [Fact]
        public void TheExpertNodeIsBoughtWithGoldOnceTheAdvancedNodesUnlockBoxIsClosed() => GameProcess.Run(typeof(TechnologyClubDispatchTests), nameof(BuyExpertResearch));

        static void BuyExpertResearch()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var technology = Module<TechnologyModule>.Instance;
            BuildRoom(3, 2);
            technology.ForceUnlockTechnology(2301);
            Play.Frames(5);
            Transform Block(long id)
            {
                Play.ClickTab(hud.MainButtonPanel.transform, "Research");
                Play.Frames(5);
                var stage = hud.technologyPanel.transform.Find("StageGraph/Content");
                return Enumerable.Range(0, stage.childCount).Select(stage.GetChild).First(b => b.GetComponent<TechnologyElementUI>().GetDataObject() is TechnologyNode n && n.Id == id);
            }
            // the advanced node is researched over the days; its box shows the furniture it unlocks and is closed
            Play.Click(Block(2302), "Research");
            Play.PressCancel();
            Assert.True(Play.Until(() =>
            {
                Play.ApproveARaise();
                Play.RunFastStep();
                return technology.CheckIsResearched(2302);
            }, 40000));
            var box = Object.FindObjectOfType<TechnologyUnlockMessageBox>();
            Assert.Equal("研究完成", box.Title.text);
            Assert.NotNull(box.GetComponentInChildren<TechnologyFurnitureBlock>());
            box.CloseButton.onClick.Invoke();
            Play.Frames(2);

            // the expert node costs 100 gold: its research button asks, and the confirm pays and starts it
            var gold = Module<SchoolModule>.Instance.CurrencyPacket.Gold;
            Play.Click(Block(2303), "Research");
            Play.Frames(2);
            var buy = Object.FindObjectsOfType<CommonMessageBox>().Single(b => b.Title.text == "解锁科技");
            buy.ButtonRoot.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
            Play.Frames(2);
            Assert.Equal(gold - 100, Module<SchoolModule>.Instance.CurrencyPacket.Gold);
            Assert.Equal(TechnologyItemUnlockState.Unlocked, technology.GetTechnologyItemInfo(2303).UnlockState);
            Play.Click(Block(2303), "Research");
            Assert.Equal(2303, technology.CurrentResearchId);
        }

        [Fact]
        public void AStaffMemberIsDispatchedToASiteTravelsMeetsItsEventAndComesBack() => GameProcess.Run(typeof(TechnologyClubDispatchTests), nameof(Dispatch));

        static void Dispatch()
        {
            Play.NewGame();
            var hud = UI_Main.Instance;
            var dispatch = Module<DispatchModule>.Instance;
            Assert.False(hud.MainButtonPanel.transform.Find("Dispatch").gameObject.activeSelf);
            var room = BuildRoom(3, 2);
            // the first node of the tree, once researched, unlocks dispatch
            Module<TechnologyModule>.Instance.ForceUnlockTechnology(2301);
            Play.Frames(2);
            Play.ClickTab(hud.MainButtonPanel.transform, "Dispatch");
            Play.Frames(5);
            Assert.Same(hud.dispatchPanel, hud.currentState);
            // the map's site has its repeating event
            var park = hud.dispatchPanel.maps[0].Targets.Single(t => t.name == "Park");
            Assert.True(park.hasEvent);
            // a click on the site opens its inspector; the player clicks its staff slot, picks the researcher in the
            // select box and starts the dispatch
            park.building.isOn = true;
            Play.Frames(2);
            var inspector = park.dispatchInspector;
            Assert.NotNull(inspector);
            var staff = room.JobSlotDict.Values.First().GetMember();
            Assert.False(inspector.DispatchBtn.interactable);
            Play.Click(inspector.transform, "CharacterSlot/Panel");
            Play.Frames(2);
            OrganizationTests.PickInSelectBox(staff);
            Assert.True(inspector.DispatchBtn.interactable);
            Play.Click(inspector.transform, "Dispatch");
            var task = dispatch.taskDic[park];
            Assert.Equal(new[] { staff }, task.Dispatchers);
            // the running dispatch keeps its cancel button in the inspector
            Play.Frames(2);
            Assert.True(inspector.DispatchBtn.gameObject.activeSelf);

            // the map is closed and the days run: the team travels to the site and meets its event
            Play.PressCancel();
            Assert.True(Play.Until(() =>
            {
                Play.RunFastStep();
                return task.state == DispatchTaskState.WaitForDispose;
            }, 20000));
            Assert.Equal(1, task.CurrentStepPointProgress);
            // a click on the team's icon deals with the event; the team comes back with its result
            park.dispatcherIcon.CurrentBtn.onClick.Invoke();
            Assert.True(Play.Until(() => task.state == DispatchTaskState.End, 200));
            var reward = Object.FindObjectOfType<CommonRewardPanel>();
            Assert.Equal(1, reward.DispatcherContainer.childCount);
            reward.ApplyBtn.onClick.Invoke();
            Play.Frames(2);
            Assert.Empty(dispatch.taskDic);
            Assert.True(park.hasEvent);
        }

        [Fact]
        public void AClubIsFoundedInItsRoomAndOpensInItsInspector() => GameProcess.Run(typeof(TechnologyClubDispatchTests), nameof(Club));

        static void Club()
        {
            Play.NewGame();
            var clubs = Module<ClubModule>.Instance;
            Assert.True(clubs.TryGetClub(1, out var club));
            Assert.False(club.IsBuild);
            // a new game puts the club in the first match spot, ready for a match (its cooldown already run)
            Assert.Same(club.Spots[0], club.player.Spot);
            Assert.Equal(0, club.MatchCoolDownTime);
            var room = BuildRoom(8, 6);
            Assert.True(club.IsBuild);
            Assert.True(room.TryGetModule(out ClubWidget widget));
            Assert.Same(club, widget.Club);
            // a click on the room opens its inspector, with the club's widget on its info page
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(room);
            Play.Frames(2);
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var clubUI = ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>();
            Assert.Same(widget, clubUI.ClubWidget);
            // its toggle sets the club's automatic recruiting
            var autoJoin = clubUI.transform.Find("AutoJoin/Toggle").GetComponent<UnityEngine.UI.Toggle>();
            var recruit = widget.AutoRecruit;
            autoJoin.isOn = !autoJoin.isOn;
            Assert.Equal(!recruit, widget.AutoRecruit);
        }

        [Fact]
        public void APieceOfMusicIsWrittenSavedAndPlayedInTheEditor()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(TechnologyClubDispatchTests), nameof(Music), data);
            GameProcess.Run(typeof(TechnologyClubDispatchTests), nameof(ReopenMusic), data);
        }

        // the club's room, and a click on it opens its inspector, where the club widget's music button opens the list of scores
        static CommonMessageBoxMusicCreate OpenMusicList()
        {
            Play.NewGame();
            var room = BuildRoom(8, 6);
            Play.PointAtFloor(room.MapFacility.Room.Occupy[0]);
            Play.LeftClick();
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            var clubUI = ObjectInspectorPanel.Instance.GetComponentInChildren<ProjectSchoolNs.UINs.ClubNs.ClubWidgetUIV2>();
            Play.Click(clubUI.transform, "EditMusic");
            Play.Frames(2);
            var list = Object.FindObjectOfType<CommonMessageBoxMusicCreate>();
            Assert.Same(list, UI_Main.Instance.currentState);
            return list;
        }

        static void Music()
        {
            var list = OpenMusicList();
            Play.Click(list.transform, "CreateMusic");
            Play.Frames(2);
            var name = Object.FindObjectOfType<CommonMessageBox_Rename>();
            // the name box's confirm (its first button) makes the new song
            name.transform.Find("Buttons").GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.Single(Module<ProjectSchoolNs.MusicEditorNs.MusicEditorModule>.Instance.MusicScoreDict);
            var editor = Object.FindObjectOfType<ProjectSchoolNs.UINs.MusicEditorNs.MusicEditPanel>();
            Assert.Same(editor, UI_Main.Instance.currentState);
            // an instrument is added from the picker
            Play.Click(editor.transform, "InstrumentCreate/CreateInstrument");
            Play.Frames(2);
            var picker = Object.FindObjectOfType<CommonMessageBoxMusicInstrumentsSelect>();
            // the picker shows one button for each instrument, the piano's, and not its template
            var piano = Assert.Single(picker.transform.Find("Instruments").GetComponentsInChildren<UnityEngine.UI.Button>());
            Assert.Equal("钢琴", piano.GetComponentInChildren<TMPro.TMP_Text>().text);
            piano.onClick.Invoke();
            Play.Frames(2);
            Assert.True(editor.transform.Find("MusicMap").gameObject.activeSelf);
            // two notes are drawn with the mouse: two cells from (2, 1), four from (6, 5)
            var area = (RectTransform)editor.transform.Find("MusicMap/ScoreArea");
            var agent = area.GetComponent<UIEventAgent>();
            var rect = area.GetWorldRect();
            var cell = rect.size / new Vector2(ProjectSchoolNs.MusicEditorNs.MusicUtil.MaxTick(ProjectSchoolNs.MusicEditorNs.MusicType.Song), 7);
            foreach (var (x, y, length) in new[] { (2, 1, 2), (6, 5, 4) })
            {
                var drag = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                Mouse.current.WarpCursorPosition(rect.min + cell * new Vector2(x + 0.5f, y + 0.5f));
                Play.Frames(1);
                agent.OnPointerDown(drag);
                agent.OnBeginDrag(drag);
                Mouse.current.WarpCursorPosition(rect.min + cell * new Vector2(x + length - 0.5f, y + 0.5f));
                Play.Frames(1);
                agent.OnDrag(drag);
                agent.OnEndDrag(drag);
            }
            Assert.Equal(2, area.Find("Notes").Cast<Transform>().Count(t => t.gameObject.activeSelf));
            // played: the time mark moves along the score
            Play.Click(editor.transform, "Play");
            Assert.True(editor.transform.Find("Pause").gameObject.activeSelf);
            Assert.True(Play.Until(() => editor.transform.Find("MusicMap/TimeBar/Mark").localPosition.x > 0)); // it plays in real time
            Play.Click(editor.transform, "Stop");
            // saved: the confirm of the save box (once the boxes before it are closed) writes the score and closes the editor
            Play.Click(editor.transform, "Save");
            Play.Box("确认").transform.Find("Buttons").GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Play.Frames(2);
            Assert.NotSame(editor, UI_Main.Instance.currentState);
            Assert.False(editor.gameObject.activeInHierarchy);
        }

        // The next game's list shows the saved song; a click opens it in the editor with its two notes.
        static void ReopenMusic()
        {
            var list = OpenMusicList();
            var song = list.GetComponentsInChildren<MusicElementUI>().Where(e => e.gameObject.activeInHierarchy).ToArray();
            Assert.Equal("新歌曲", song.Single().transform.Find("Music/Text").GetComponent<TMPro.TMP_Text>().text);
            Play.Click(song.Single().transform, "Music");
            Play.Frames(2);
            var editor = Object.FindObjectOfType<ProjectSchoolNs.UINs.MusicEditorNs.MusicEditPanel>();
            Assert.Same(editor, UI_Main.Instance.currentState);
            var notes = editor.transform.Find("MusicMap/ScoreArea/Notes").GetComponentsInChildren<ProjectSchoolNs.UINs.MusicEditorNs.NoteBlock>()
                .Where(b => b.gameObject.activeSelf).Select(b => (b.data.Position, b.data.Length)).OrderBy(n => n.Position.x);
            Assert.Equal(new[] { (new Vector2Int(2, 1), 2), (new Vector2Int(6, 5), 4) }, notes);
        }
    }
}
