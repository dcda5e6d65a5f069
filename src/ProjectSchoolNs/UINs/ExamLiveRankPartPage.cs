/*
 * Fills a ranking grid with the latest live-exam results and fills each row from one student's
 * result. The page's SetData does not use the school result it receives. It hands
 * LiveGamePlayModule's lastExamResults to the grid, which drives ExamLiveRankRow.OnSetData once
 * per entry. A one-shot sound plays each time the page is filled.
 */
using Zennerix;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.AudioNs;

namespace ProjectSchoolNs.UINs
{
    public class ExamLiveRankPartPage : ExamPerformancePartPage
	{
		[SerializeField]
		private GridView studentScorePanel;
		public override void SetData(SchoolExamResult schoolExamResult)
        {
			// The schoolExamResult argument is never read, so the rows always show whatever the
			// live module last stored, whichever result the panel passes in.
			studentScorePanel.UpdateContents(Module<LiveGamePlayModule>.Instance.lastExamResults);
			Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/ExpBar 1");
		}
	}

	public class ExamLiveRankRow : ListViewCell<LiveStudentExamResult>
	{
		public TextMeshProUGUI rank;
		public TextMeshProUGUI CharacterName;
		public TextMeshProUGUI ClassName;
		public TextMeshProUGUI score;
		public TextMeshProUGUI level;
		public TextMeshProUGUI reward;
		public Image bg;
        public Image charactericon;

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }
        protected override void OnSetData(LiveStudentExamResult lser)
        {
			// A null entry returns before any field is written, so a reused row keeps the texts,
			// icon and colour it showed before.
			if (lser == null)
			{
				return;
			}
			StudentExamResult result = lser.result;
			CharacterName.text = result.character.CharacterInfo.CharacterName;
			ClassName.text = result.character.CharacterInfo.Job.JobName;
            charactericon.sprite = result.character.CharacterInfo.Icon;
			score.text = result.ExamScore.ToString();
			// Background colour, level text and reward all come from the entry's level; a reward
			// of 50 is shown as "+50".
			bg.color = lser.level.bgColor;
			level.text = lser.level.text.GetText();
			rank.text = lser.rank.ToString();
			reward.text = "+" + lser.level.reward.ToString();

		}
	}

}
