/*
 * Keeps each guid's current and total score, saves and loads them as JSON, and derives the
 * engagement score as the sum of all totals. Score changes in this module go through AddScore,
 * which clamps at zero and at the ulong maximum and raises totals only on gains.
 * CalculateExamReward runs on the examination module's exam calculation event. It ranks live
 * users' exam results and pays each one the reward of the first matching level.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs
{
    public partial class LiveGamePlayModule
    {
        public ulong EngagementScore => engagementScore;
        public event Action? OnLiveUserScoreChanged;
        public event Action? OnEngagementScoreChanged;
        private ulong engagementScore;

        /// <summary>
        /// Loads scores, computes the engagement total from them, then subscribes the exam reward
        /// handler.
        /// </summary>
        private void InitLiveUserScore()
        {
            LoadLiveUserScore();
            UpdateEngagementScore();
            Module<ExaminationModule>.Instance.OnCalcExam += CalculateExamReward;
        }

        private void LoadLiveUserScore()
        {
            liveUserScoreDict.Clear();
            if (!File.Exists(liveUserScorePath))
            {
                return;
            }
            string json = File.ReadAllText(liveUserScorePath);
            if (string.IsNullOrEmpty(json))
            {
                json = "{}";
            }
            var data = JsonUtility.FromJson<LiveScore_PO>(json);
            if (data?.LiveUserScores == null)
            {
                return;
            }
            foreach (var item in data.LiveUserScores)
            {
                long uid = item.UID;
                // Old records keyed by UID take the UID as their guid; records with no guid at all
                // are dropped.
                if (uid != 0 && string.IsNullOrEmpty(item.Guid))
                {
                    item.Guid = uid.ToString();
                }
                if (!string.IsNullOrEmpty(item.Guid))
                {
                    item.UID = 0;
                    liveUserScoreDict[item.Guid] = item;
                }
            }
        }

        /// <summary>
        /// An empty score table is not written, so an existing file keeps its previous contents.
        /// </summary>
        private void SaveLiveUserScore()
        {
            LiveScore_PO data = new LiveScore_PO();
            data.LiveUserScores = liveUserScoreDict.Values.ToArray();
            if (data.LiveUserScores.Length == 0)
            {
                return;
            }
            if (!Directory.Exists(liveDataFolder))
            {
                Directory.CreateDirectory(liveDataFolder);
            }
            string json = JsonUtility.ToJson(data);
            File.WriteAllText(liveUserScorePath, json);
        }

        private void DirtyScoreChange()
        {
            engagementScoreDirty = true;
            scoreDirty = true;
            scoreRankDirty = true;
        }

        /// <summary>
        /// Sums every stored total, including users no longer in the game, then clears its flag and
        /// raises the event.
        /// </summary>
        private void UpdateEngagementScore()
        {
            engagementScoreDirty = false;
            engagementScore = 0;
            foreach (var (key, value) in liveUserScoreDict)
            {
                engagementScore += value.TotalScore;
            }
            OnEngagementScoreChanged?.Invoke();
        }

        /// <summary>
        /// Only results of characters that belong to in-game live users are ranked, best exam score
        /// first, so rank 1 is the best live user rather than the best student overall.
        /// </summary>
        private void CalculateExamReward(SchoolExamResult schoolExamResult)
        {
            var sortResults = schoolExamResult.PassedResults.Concat(schoolExamResult.FailResults)
                .OrderByDescending((StudentExamResult ser) => ser.ExamScore)
                .Where(ser => characterIdLiveUserDict.ContainsKey(ser.character.Id))
                .ToArray();
            if (sortResults.Length == 0)
            {
                return;
            }
            // Sort keys put exact ranks first (rank / 100, so rank 3 sorts at 0.03), then
            // proportional ranks by size (1 + proportion, so 0.1 sorts at 1.1), then any other
            // type at 10.
            var levels = config.examLevelConfigs.OrderBy(level => level.type switch
            {
                LiveExamLevelConfig.Type.ExactRank => (float)level.rank / 100,
                LiveExamLevelConfig.Type.ProportionalRank => 1f + level.proportion,
                _ => 10,
            }).ToArray();
            // The previous exam's list is replaced; every ranked result gets an entry, with level
            // left unset when no level matches.
            lastExamResults.Clear();
            for (int i = 0; i < sortResults.Length; i++)
            {
                var item = sortResults[i];
                int rank = i + 1;
                LiveStudentExamResult liveStudentExamResult = new()
                {
                    result = item,
                    rank = rank,
                };
                lastExamResults.Add(liveStudentExamResult);
                foreach (var level in levels)
                {
                    bool success;
                    switch (level.type)
                    {
                        case LiveExamLevelConfig.Type.ExactRank:
                            success = item.IsPass && rank == level.rank;
                            break;
                        case LiveExamLevelConfig.Type.ProportionalRank:
                            // With 20 ranked users and a proportion of 0.25, passing ranks 1 to 5
                            // match.
                            success = item.IsPass && rank <= sortResults.Length * level.proportion;
                            break;
                        // Any other level type matches every result, passed or not.
                        default:
                            success = true;
                            break;
                    }
                    // The first matching level in sorted order wins and the loop stops.
                    if (success)
                    {
                        liveStudentExamResult.level = level;
                        if (!characterIdLiveUserDict.TryGetValue(item.character.Id, out var liveUser))
                        {
                            break;
                        }
                        // notifyChanged true marks engagement and score dirty, but not the score
                        // ranking.
                        AddScore(liveUser.Guid, level.reward, true);
                        break;
                    }
                }
            }
        }
        public readonly List<LiveStudentExamResult> lastExamResults = new List<LiveStudentExamResult>();

        /// <summary>
        /// Creates a zero score entry for an unknown guid even when modify is 0. Gains raise both
        /// Score and TotalScore, clamped at ulong.MaxValue; losses lower only Score and stop at 0,
        /// so a score of 30 with modify -50 ends at 0.
        /// </summary>
        private void AddScore(string guid, int modify, bool notifyChanged)
        {
            if (!liveUserScoreDict.TryGetValue(guid, out var score))
            {
                score = new LiveUserScore(guid);
                liveUserScoreDict[guid] = score;
            }
            if (modify == 0)
            {
                return;
            }
            ulong oldScore = score.Score;
            if (modify > 0)
            {
                // Comparing against the remaining headroom avoids wrapping: if modify exceeds
                // MaxValue - Score, Score is set to MaxValue.
                ulong remain = ulong.MaxValue - score.Score;
                if ((ulong)modify > remain)
                {
                    score.Score = ulong.MaxValue;
                }
                else
                {
                    score.Score += (ulong)modify;
                }

                ulong totalRemain = ulong.MaxValue - score.TotalScore;
                if ((ulong)modify > totalRemain)
                {
                    score.TotalScore = ulong.MaxValue;
                }
                else
                {
                    score.TotalScore += (ulong)modify;
                }
            }
            else
            {
                ulong interegeModifyScore = (ulong)(-modify);
                if (score.Score < interegeModifyScore)
                {
                    score.Score = 0;
                }
                else
                {
                    score.Score -= interegeModifyScore;
                }
            }
            // Flags are set only when the current score moved; a loss on a score already at 0 sets
            // nothing.
            if (oldScore == score.Score)
            {
                return;
            }
            if (notifyChanged)
            {
                engagementScoreDirty = true;
                scoreDirty = true;
            }
        }
    }
}
