/*
 * Routes chat into the active vote while one runs. StartVote stores the vote data and shows a
 * start notice, and VoteChat parses each chat as a number and passes it with the sender's guid to
 * the vote. The module's update calls EndVote once the data reports End; EndVote shows a closing
 * notice and drops the data.
 */
using FrameworkNs;
using System;

namespace ProjectSchoolNs.LiveNs
{
    public partial class LiveGamePlayModule
    {
        private LiveVoteData? liveVoteData;

        private void VoteChat(ILiveChat chat)
        {
            // Messages that are not whole numbers are ignored: "2" is passed as index 2, while
            // "two" does nothing.
            if (!int.TryParse(chat.Message, out int index))
            {
                return;
            }
            liveVoteData.Vote(chat.Guid, index);
        }

        /// <summary>
        /// Replaces any vote stored earlier.
        /// </summary>
        public void StartVote(LiveVoteData data)
        {
            liveVoteData = data;
            liveVoteData.StartVote();
            var voteStartdTitle = Framework.I18nMgr.GetFormartText("投票开始提示标题", @"投票{0}已经开始", liveVoteData.VoteName);
            var voteStartdText = Framework.I18nMgr.GetText("投票开始提示内容", @"输入弹幕进行互动");
            UINs.CommonMessageBox.NewSoftMessageBoxV2(voteStartdTitle, voteStartdText, null, null, "CommonSoftMessageBoxV2", 5);
        }

        /// <summary>
        /// triggerEnd is passed on to the vote data; the stored vote is cleared only when OnUpdate
        /// later sees its state at End.
        /// </summary>
        public void AbortVote(bool triggerEnd)
        {
            if (liveVoteData == null)
            {
                return;
            }
            liveVoteData.AbortVote(triggerEnd);
        }

        private void EndVote()
        {
            var voteEndTitle = Framework.I18nMgr.GetFormartText("投票结束提示标题", @"投票{0}已经结束", liveVoteData.VoteName);
            var voteEndText = Framework.I18nMgr.GetText("投票结束提示内容", @"感谢参与");
            UINs.CommonMessageBox.NewSoftMessageBoxV2(voteEndTitle, voteEndText, null, null, "CommonSoftMessageBoxV2", 5);
            liveVoteData = null;
        }
    }
}
