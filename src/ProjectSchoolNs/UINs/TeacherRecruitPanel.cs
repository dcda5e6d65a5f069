/*
 * The teacher version of the staff recruit panel. It supplies the teacher recruit sub-module and,
 * on Refresh, counts hired teachers in the culture, science, arts and sports categories, writes
 * each count to its label, and colours a label with color0 when its count is zero and color1
 * otherwise. Each count makes its own pass over the teacher list.
 */
#nullable enable
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;

#nullable enable
namespace ProjectSchoolNs.UINs
{
	public class TeacherRecruitPanel : StaffRecruitPanelBase
	{
		[SerializeField]
		private TextMeshProUGUI teacherCultureCounter = null!;

		[SerializeField]
		private TextMeshProUGUI teacherScienceCounter = null!;

		[SerializeField]
		private TextMeshProUGUI teacherArtsCounter = null!;

		[SerializeField]
		private TextMeshProUGUI teacherSportsCounter = null!;

		protected override StaffRecruitSubModuleBase subModule => Module<CharacterModule>.Instance.teacherRecruitSubModule;

		protected override void Refresh(StaffMarketTab tab)
		{
			var cultureCount = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.culture);
			var scienceCount = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.science);
			var artsCount = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.arts);
			var sportsCount = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.sports);
			teacherCultureCounter.text = cultureCount.ToString();
			teacherScienceCounter.text = scienceCount.ToString();
			teacherArtsCounter.text = artsCount.ToString();
			teacherSportsCounter.text = sportsCount.ToString();
			teacherCultureCounter.color = cultureCount == 0 ? color0 : color1;
			teacherScienceCounter.color = scienceCount == 0 ? color0 : color1;
			teacherArtsCounter.color = artsCount == 0 ? color0 : color1;
			teacherSportsCounter.color = sportsCount == 0 ? color0 : color1;
		}
	}
}
