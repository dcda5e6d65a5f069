using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.TimeNs;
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

        static CharacterModule Characters => Module<CharacterModule>.Instance;

        static CharacterEntity RecruitStudent() =>
            Characters.StudentRecruitSubModule.RecruitStudent(Characters.CharacterGeneratorConfig.GenerateStudentV2(null, 1, Module<StudentSourcesModule>.Instance.localStudentSource, false));

        static void Recruit()
        {
            Play.NewGame();
            var student = RecruitStudent();
            var teacher = Characters.teacherRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateTeacherV2());
            var staff = Characters.otherStaffRecruitSubModule.RecruitStaff(Characters.CharacterGeneratorConfig.GenerateOtherStaff());

            var job = Assert.IsType<Student>(student.Job);
            Assert.Same(Module<StudentSourcesModule>.Instance.localStudentSource, job.studentSource);
            Assert.NotNull(job.TargetMajor);
            Assert.IsType<Teacher>(teacher.Job);
            Assert.IsType<OtherStaff>(staff.Job);
            Assert.All(new[] { student, teacher, staff }, c => Assert.False(string.IsNullOrEmpty(c.Name)));
            Assert.Equal(4, Characters.CharacterEntities.Count); // the president and the three recruits
        }

        static void Live()
        {
            Play.NewGame();
            var first = RecruitStudent();
            var second = RecruitStudent();
            var start = first.Position;
            Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
            Assert.True(Play.Until(() => Vector3.Distance(first.Position, start) > 1));
            Assert.True(first.IsAttendance);

            // the need for recreation grows until it costs satisfaction, then the student goes to play and it is met
            Assert.True(first.TryGetCharacterCustomProperty(CharacterCustomPropertyType.RecreationProperty, out RecreationProperty recreation));
            Assert.True(Play.Until(() => first.CharacterInfo.Satisfaction < -1, 3000));
            Assert.True(Play.Until(() => recreation.Value < 0.1f, 3000));
            Assert.True(Play.Until(() => first.CharacterInfo.Satisfaction == 0, 3000));

            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(first);
            Assert.Same(first, CharacterArrows.Instance.followCharacter);

            var relationships = Module<RelationshipModule>.Instance;
            relationships.ModifyRelation(first.CharacterInfo, second.CharacterInfo, 1, false);
            var link = relationships.CharacterLinker[(first.CharacterInfo.Id, second.CharacterInfo.Id)];
            Assert.Equal(RelationRank.normal, link.GetRank());
            relationships.ModifyRelation(first.CharacterInfo, second.CharacterInfo, 30, false);
            Assert.Equal(RelationRank.friend, link.GetRank());

            var difficulty = first.CharacterInfo.ManagementDifficulty.Value;
            first.AddTag(1);
            Assert.Equal(difficulty + 2, first.CharacterInfo.ManagementDifficulty.Value);
            var speed = first.MoveSpeedFactor.Value;
            first.AddBuff(2);
            Play.Frames(2);
            Assert.Equal(speed + 0.5f, first.MoveSpeedFactor.Value, 3);
        }
    }
}
