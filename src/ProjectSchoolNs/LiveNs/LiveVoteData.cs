/*
 * Runs one timed vote. StartVote resets the tallies and the timer, Vote records or moves a voter's
 * choice, Update counts down and ends the vote at zero, and AbortVote ends it early with or
 * without the event. votes maps each voter id to its chosen index, and counts mirrors that per
 * option.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 一次弹幕投票：观众发送选项序号（从 0 开始）投票，每人一票，可改投；
    /// 到时或中止后进入 End，得票最多的选项（平票取序号小的）为结果
    /// </summary>
    public class LiveVoteData
    {
        private readonly Dictionary<string, int> votes = new Dictionary<string, int>();
        private readonly int[] counts;
        private float remainTime;

        public string VoteName { get; }
        public string[] Options { get; }
        public float Duration { get; }
        public LiveVoteState State { get; private set; } = LiveVoteState.NotStarted;
        public IReadOnlyList<int> Counts => counts;
        public float RemainTime => remainTime;

        /// <summary>
        /// 投票正常结束时回调，参数为得票最多的选项序号，无人投票时为 -1
        /// </summary>
        public event Action<int> OnVoteEnd;

        public LiveVoteData(string voteName, string[] options, float duration)
        {
            VoteName = voteName;
            Options = options;
            Duration = duration;
            // One tally per option, sized at construction; StartVote zeroes it instead of
            // reallocating.
            counts = new int[options.Length];
        }

        public void StartVote()
        {
            votes.Clear();
            Array.Clear(counts, 0, counts.Length);
            remainTime = Duration;
            State = LiveVoteState.Voting;
        }

        public void Vote(string guid, int index)
        {
            if (State != LiveVoteState.Voting || index < 0 || index >= counts.Length)
            {
                return;
            }
            if (votes.TryGetValue(guid, out int old))
            {
                // Changing a vote moves one count: a voter who picks 0 and then 2 adds nothing to
                // option 0 and 1 to option 2.
                counts[old]--;
            }
            votes[guid] = index;
            counts[index]++;
        }

        /// <summary>
        /// 按非缩放时间倒计时，暂停游戏不影响投票
        /// </summary>
        public void Update()
        {
            if (State != LiveVoteState.Voting)
            {
                return;
            }
            remainTime -= Time.unscaledDeltaTime;
            if (remainTime <= 0)
            {
                End(true);
            }
        }

        /// <summary>
        /// Aborting after the vote has ended does nothing, so OnVoteEnd fires at most once per
        /// StartVote.
        /// </summary>
        public void AbortVote(bool triggerEnd)
        {
            if (State == LiveVoteState.Voting)
            {
                End(triggerEnd);
            }
        }

        public int GetResult()
        {
            int best = -1;
            for (int i = 0; i < counts.Length; i++)
            {
                // A strictly greater count is needed to win, so ties keep the earlier option:
                // counts {2,3,3} give 1, and all zeros give -1.
                if (counts[i] > 0 && (best < 0 || counts[i] > counts[best]))
                {
                    best = i;
                }
            }
            return best;
        }

        private void End(bool triggerEnd)
        {
            State = LiveVoteState.End;
            if (triggerEnd)
            {
                OnVoteEnd?.Invoke(GetResult());
            }
        }
    }
}
