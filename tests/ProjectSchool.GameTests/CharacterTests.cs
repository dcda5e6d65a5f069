/*
 * Drives a running game through recruitment and a student's day, each [Fact] handing one static
 * scenario to GameProcess.Run by name. Recruit goes from the local student source's inspector
 * through its subscribe and confirm panels to the recruit page, admits every applicant, then hires
 * one teacher and one other staff member through HireFromMarket. Live recruits two students, lets
 * time run and checks movement, the recreation need against satisfaction, selection, relationship
 * ranks and the effect of one tag and one buff. HireFromMarket is internal, so other tests in the
 * assembly can reuse it.
 */
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Xunit;
using Zennerix.CharacterSystem;

namespace ProjectSchool.GameTests
{
    public class CharacterTests
    {
        [Fact]
        public void StudentsTeachersAndStaffAreRecruited() => GameProcess.Run(typeof(CharacterTests), nameof(Recruit));

        [Fact]
        public void CharactersWalkMeetTheirNeedsAreSelectedRelateAndTakeTagsAndBuffs() => GameProcess.Run(typeof(CharacterTests), nameof(Live));

        /// <summary>
        /// Read from Module&lt;CharacterModule&gt;.Instance on every access, so it always refers to
        /// the module of the game currently running.
        /// </summary>
        static CharacterModule Characters => Module<CharacterModule>.Instance;

        // The recruit panel's market page: its confirm button calls an applicant, whose card's recruit button hires them.
        internal static CharacterEntity HireFromMarket(UIPanelBase panel, string page, StaffRecruitSubModuleBase recruit)
        {
            // One frame lets the freshly opened panel lay out its page before the page is looked
            // up and checked as active.
            Play.Frames(1);
            var market = panel.transform.Find(page + "/Page0");
            Assert.True(market.gameObject.activeInHierarchy);
            Play.Click(market, "Confirm");
            // The confirm must bring exactly one applicant; Assert.Single fails on none or several
            // and returns that one, so its id is still known after hiring empties the list.
            var applicant = Assert.Single(recruit.RecruitableStaffList);
            // Two frames pass before the cards are read so the market page can show the
            // applicant's card; inactive cards are left out of the count.
            Play.Frames(2);
            var card = Assert.Single(market.GetComponentsInChildren<StaffRecruitCard>(), c => c.isActiveAndEnabled);
            Play.Click(card.transform, "Content/Recruit");
            // Hiring removes the applicant from the recruitable list, so an empty list confirms
            // that the recruit click took effect.
            Assert.Empty(recruit.RecruitableStaffList);
            // The applicant's character id is looked up in the character module to return the
            // hired entity.
            return Characters.GetCharacterEntity(applicant.Character.Id);
        }

        static void Recruit()
        {
            Play.NewGame();
            var source = Module<StudentSourcesModule>.Instance.localStudentSource;
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject((OutsideStudentSource)source.owner); // a click on the source
            var inspector = ObjectInspectorPanel.Instance.GetComponentInChildren<StudentSourceInspector>();
            Play.Click(inspector.transform, "KnockDoor");
            // Knocking opens the subscribe panel as the HUD's current state; IsType both checks
            // this and returns the panel for the next click.
            var subscribe = Assert.IsType<StudentSourceSubscribePanel>(UI_Main.Instance.currentState);
            Play.Click(subscribe.transform, "Confirm");
            Play.Frames(1);
            // One frame after the subscribe confirm, the source is recruiting and the confirm
            // panel has replaced the subscribe panel.
            Assert.True(source.isRecruiting);
            var confirm = Assert.IsType<StudentSourceConfirmPanel>(UI_Main.Instance.currentState);
            Play.Click(confirm.transform, "Confirm"); // closing it brings the first batch of applicants to the recruit page
            // Play.Until keeps the game running until the HUD switches to the recruit panel, and
            // returns false if that never happens.
            Assert.True(Play.Until(() => UI_Main.Instance.currentState == UI_Main.Instance.recruitPanel));
            var page = UI_Main.Instance.studentRecruitPanel;
            Assert.True(page.gameObject.activeInHierarchy);
            var applicants = source.GetRecruitableStudents().ToArray();
            // Each recruitable student has one active card on the page, e.g. three applicants must
            // give three active StudentRecruitCard components.
            Assert.Equal(applicants.Length, page.GetComponentsInChildren<StudentRecruitCard>().Count(c => c.isActiveAndEnabled));
            Play.Click(page.transform, "AutoSelect"); // admit all
            // Entities are looked up by the ids of the applicants read before admission, since the
            // source's list is empty afterwards.
            var students = applicants.Select(a => Characters.GetCharacterEntity(a.Character.Id)).ToArray();
            // Each admitted character's job must be a Student whose studentSource is this very
            // source, compared by reference.
            Assert.All(students, s => Assert.Same(source, Assert.IsType<Student>(s.Job).studentSource));
            Assert.Empty(source.GetRecruitableStudents());

            var teacher = HireFromMarket(UI_Main.OpenTeacherRecruitPanel(), "TeacherRecruitPanel", Characters.teacherRecruitSubModule);
            var staff = HireFromMarket(UI_Main.OpenOtherStaffRecruitPanel(), "OtherStaffRecruitPanel", Characters.otherStaffRecruitSubModule);
            Assert.IsType<Teacher>(teacher.Job);
            Assert.IsType<OtherStaff>(staff.Job);
            // Every hired character, students, teacher and staff alike, must have been given a
            // non-empty name.
            Assert.All(students.Append(teacher).Append(staff), c => Assert.False(string.IsNullOrEmpty(c.Name)));
        }

        static void Live()
        {
            Play.NewGame();
            var first = Play.RecruitStudent();
            var second = Play.RecruitStudent();
            MissionTests.CloseTheMilestones(); // two students reach the first ending stage
            var start = first.Position;
            // Normal speed is set from the HUD so characters start to move; the first student has
            // to get more than one unit away from where it stood.
            Play.Click(UI_Main.Instance.uiMainPanel.transform.Find("TimeControl"), "Speed1");
            Assert.True(Play.Until(() => Vector3.Distance(first.Position, start) > 1));
            Assert.True(first.IsAttendance);

            // the need for recreation grows until it costs satisfaction, then the student goes to play and it is met
            Assert.True(first.TryGetCharacterCustomProperty(CharacterCustomPropertyType.RecreationProperty, out RecreationProperty recreation));
            // The three waits run in order, each capped at 3000: satisfaction drops below -1, then
            // recreation falls under 0.1, then satisfaction returns to exactly 0.
            Assert.True(Play.Until(() => first.CharacterInfo.Satisfaction < -1, 3000));
            Assert.True(Play.Until(() => recreation.Value < 0.1f, 3000));
            Assert.True(Play.Until(() => first.CharacterInfo.Satisfaction == 0, 3000));
            Assert.True(first.GetCharacterCustomProperty<HungerProperty>(CharacterCustomPropertyType.HungerProperty).Value < 0.7f); // hunger falls at its own rate meanwhile

            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(first); // a click on the character
            // Selecting the character makes the arrows follow it and opens the inspector bound to
            // the same entity.
            Assert.Same(first, CharacterArrows.Instance.followCharacter);
            Assert.True(ObjectInspectorPanel.Instance.isOpen);
            Assert.Same(first, ObjectInspectorPanel.Instance.GetComponentInChildren<CharacterInspecterV2>().data);

            var relationships = Module<RelationshipModule>.Instance;
            // A change of 1 from first to second gives a link, kept under the ordered pair of
            // their ids, whose rank is still normal.
            relationships.ModifyRelation(first.CharacterInfo, second.CharacterInfo, 1, false);
            var link = relationships.CharacterLinker[(first.CharacterInfo.Id, second.CharacterInfo.Id)];
            Assert.Equal(RelationRank.normal, link.GetRank());
            // Another 30, so 31 in all, lifts the rank above normal.
            relationships.ModifyRelation(first.CharacterInfo, second.CharacterInfo, 30, false);
            // friends, or a hidden love where one's attraction to the other (the height and build tags) reaches its start
            Assert.Contains(link.GetRank(), new[] { RelationRank.friend, RelationRank.hiddenLove });

            var difficulty = first.CharacterInfo.ManagementDifficulty.Value;
            // Tag 1 raises management difficulty by exactly 2, e.g. 3 becomes 5.
            first.AddTag(1);
            Assert.Equal(difficulty + 2, first.CharacterInfo.ManagementDifficulty.Value);
            var speed = first.MoveSpeedFactor.Value;
            // Buff 2 adds 0.5 to the move speed factor; two frames let it apply, and the
            // comparison rounds to 3 decimal places.
            first.AddBuff(2);
            Play.Frames(2);
            Assert.Equal(speed + 0.5f, first.MoveSpeedFactor.Value, 3);
        }
    }
}
