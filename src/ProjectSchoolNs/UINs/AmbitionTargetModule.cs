/*
 * Fills a character widget with a student's target major: markers and rewards for three stages,
 * and the school and major block when one is assigned. Non-students get only the base data.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class AmbitionTargetModule : UIInfoWidget<Character>
	{
		[SerializeField] private TargetSchoolMajorUIBlock   targetSchoolMajorUIBlock;
		[SerializeField] private MajorStageRewardUIBlock[]  rewards;
		
		public override void SetData(Character data)
		{
			base.SetData(data);
			if (data.Job is not Student student)
			{
				return;
			}
			
			var major = student.TargetMajor;
			
			// For Level 2, stage 1 is marked finished if its requirement is met, stage 2 is
			// current and stage 3 shows neither; rewards needs at least three entries.
			for (var i = 1; i <= 3; i++)
			{
				rewards[i - 1].currentState.gameObject.SetActive(i == student.Level);
				rewards[i - 1].finished.gameObject.SetActive(i < student.Level && student.SecondProperty.Satisfy(student.GetMajorRequirementStruct(i)));
			}
			
			// The first two rewards scale by the preset's ExamRewardFactor; the third comes from
			// GetPerfectReward.
			rewards[0].reward.SetData(major.reward1           * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor);
			rewards[1].reward.SetData(major.reward2           * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor);
			rewards[2].reward.SetData(student.studentSource.GetPerfectReward(major, 3, true));

			if (targetSchoolMajorUIBlock)
			{
				targetSchoolMajorUIBlock.SetData(student.studentSource, major);
			}
			
		}
	}
}
