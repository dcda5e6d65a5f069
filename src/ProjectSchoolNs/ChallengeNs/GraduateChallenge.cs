/*
 * Counts graduates toward a levelled target, optionally only those whose target major difficulty
 * passes a configured comparison. The nested Info listens to the examination module's
 * graduate-count event between OnSetup and OnShutdown. On each event it reads the school exam
 * result and passes to AddValue either the whole graduate count or the number of matching passed
 * graduates.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class GraduateChallenge : CommonLevelChallengeBase<GraduateChallenge.Info, GraduateLevelChallengeConfig>
    {
        public class Info : CommonLevelInfoBase<GraduateChallenge>
        {
            /// <summary>
            /// CompletedMajor in the current level config chooses between a formatted name that
            /// includes MajorLevel and a plain graduate-count name.
            /// </summary>
            public override string Name =>
                levelConfig.CompletedMajor
                    ? Framework.I18nMgr.GetFormartText("挑战项目：循环毕业志愿", "培养{0}星及以上志愿毕业生", levelConfig.MajorLevel)
                    : Framework.I18nMgr.GetText("毕业人数");


            protected override void OnSetup()
            {
                base.OnSetup();
                Module<ExaminationModule>.Instance.OnGraduateCountChanged += OnGraduateCountChanged;
            }

            protected override void OnSetLevel()
            {
                base.OnSetLevel();
                // OnSetLevel is reached from SetLevel and, after OnLoadState, from LoadState, so
                // both paths leave the running value at zero.
                currentValue = 0;
            }

            private void OnGraduateCountChanged()
            {
                var examResult = Module<ExaminationModule>.Instance.SchoolExamResult;
                // Without an exam result there is nothing to count for this event.
                if (examResult == null)
                    return;
                if (levelConfig.CompletedMajor)
                {
                    var value = 0;
                    // The pooled dictionary maps each character to its passed result, so each
                    // graduate needs one lookup. A later entry for the same character overwrites
                    // an earlier one, and the scope returns the dictionary to the pool.
                    using (var examResultDictionaryScope =
                           FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<Dictionary<CharacterEntity, StudentExamResult>>(out var onceAll))
                    {
                        foreach (var studentExamResult in examResult.PassedResults)
                            onceAll[studentExamResult.character] = studentExamResult;
                        foreach (var studentCharacter in examResult.GraduateStudents)
                        {
                            // A graduate is skipped when it has no entry or its entry is not
                            // marked passed.
                            if (!onceAll.TryGetValue(studentCharacter, out var item))
                                continue;
                            if (!item.IsPass)
                                continue;
                            var student = studentCharacter.Job as Student;
                            // Example: with GreaterOrEqual and MajorLevel 3, graduates targeting
                            // difficulty 3 or 5 count and one targeting 2 does not. A comparison
                            // value not listed here counts nothing.
                            switch (levelConfig.Comparision)
                            {
                                case Comparision.Equal:
                                    if (student.TargetMajor.difficulty == levelConfig.MajorLevel)
                                        value++;
                                    break;
                                case Comparision.NotEqual:
                                    if (student.TargetMajor.difficulty != levelConfig.MajorLevel)
                                        value++;
                                    break;
                                case Comparision.Greater:
                                    if (student.TargetMajor.difficulty > levelConfig.MajorLevel)
                                        value++;
                                    break;
                                case Comparision.GreaterOrEqual:
                                    if (student.TargetMajor.difficulty >= levelConfig.MajorLevel)
                                        value++;
                                    break;
                                case Comparision.Less:
                                    if (student.TargetMajor.difficulty < levelConfig.MajorLevel)
                                        value++;
                                    break;
                                case Comparision.LessOrEqual:
                                    if (student.TargetMajor.difficulty <= levelConfig.MajorLevel)
                                        value++;
                                    break;
                            }
                        }
                    }

                    AddValue(value);
                }
                else
                {
                    // Without the major filter, every student in GraduateStudents counts.
                    AddValue(examResult.GraduateStudents.Count);
                }
            }

            protected override void OnShutdown()
            {
                Module<ExaminationModule>.Instance.OnGraduateCountChanged -= OnGraduateCountChanged;
                base.OnShutdown();
            }
        }
    }
}
