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
	/// <summary>
	/// Shows how many teachers are currently hired in each of the four categories.
	/// </summary>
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

		/// <summary>
		/// The tab argument is not used; counts come from hired teachers.
		/// </summary>
		protected override void Refresh(StaffMarketTab tab)
		{
			// Every entry in teacherList is taken to be a Teacher; a different job would make the
			// cast null.
			var num1 = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.culture);
			var num2 = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.science);
			var num3 = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.arts);
			var num4 = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count(tmp => (tmp.Job as Teacher).CategoryType == CategoryType.sports);
			teacherCultureCounter.text = num1.ToString();
			teacherScienceCounter.text = num2.ToString();
			teacherArtsCounter.text = num3.ToString();
			teacherSportsCounter.text = num4.ToString();
			// color0 marks a category with no teachers and color1 one that has at least one.
			teacherCultureCounter.color = num1 == 0 ? color0 : color1;
			teacherScienceCounter.color = num2 == 0 ? color0 : color1;
			teacherArtsCounter.color = num3 == 0 ? color0 : color1;
			teacherSportsCounter.color = num4 == 0 ? color0 : color1;
		}
	}
}
