/*
 * Builds the end-of-game report panel. Awake caches the major-completion figures, picks the
 * graduation photo to show and hooks ReplaceAllText to the localization group's OnTextReplaced
 * event. Each time that event fires, every assigned text has its bracketed placeholders swapped
 * for values read from the game modules, plus comment lines chosen by thresholds. Only the major
 * figures are cached in fields; every other value is read fresh at replacement time.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AlbumNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class EndingReportPanel:UIPanelBase
	{
		public TextMeshProUGUI[] textsToReplace;
		public RawImage photo;
		public GameObject defualt;
		public Image mostMajorIcon;
		public LocalizationTextGroup_TMP localizationGroup;
		/// <summary>
		/// Stays null when TryGetTargetMajor finds no entry for the top key, and then the icon is
		/// left unchanged.
		/// </summary>
		TargetMajorItem mostMajor;
		int mostMajorCount;
		/// <summary>
		/// Sum of all completion counts across majors, reused for the achievement ratio; e.g.
		/// counts 5 and 3 give 8.
		/// </summary>
		int majorAchieveCount;
		void Awake()
		{
			// MaxOne ranks the dictionary entries by their completion count and yields that
			// entry's key and count.
			var (mostMajorKey,mostMajorValue)=Module<CharacterModule>.Instance.StudentSubModule.majorCompleteDict.MaxOne(pair => pair.Value);
			if (Module<TargetMajorModule>.Instance.TryGetTargetMajor(mostMajorKey, out mostMajor))
			{
				mostMajorIcon.sprite = mostMajor.icon;
			}
			this.mostMajorCount = mostMajorValue;
			
			majorAchieveCount=Module<CharacterModule>.Instance.StudentSubModule.majorCompleteDict.Values.Sum();
			localizationGroup.OnTextReplaced+=ReplaceAllText;
			
			// The placeholder object stays visible until a graduation photo texture is delivered.
			defualt.SetActive(true);
			photo.gameObject.SetActive(false);
			
			if (Module<AlbumModule>.Instance.GraduationPhoto.Count > 0)
			{
				// Uses the last entry of GraduationPhoto.
				Photo photoInfo = Module<AlbumModule>.Instance.GraduationPhoto[Module<AlbumModule>.Instance.GraduationPhoto.Count-1];
				photoInfo.ReqPhoto(tex =>
				{
					photo.texture = tex;
					photo.gameObject.SetActive(true);
					defualt.SetActive(false);
				});
				// Shows a texture already on the RawImage at once, including one the callback set
				// synchronously, instead of waiting for a later delivery.
				if (photo.texture != null)
				{
					photo.gameObject.SetActive(true);
					defualt.SetActive(false);
				}
			}
		}
		
		void ReplaceAllText()
		{
			if (textsToReplace != null)
			{
				foreach (TextMeshProUGUI text in textsToReplace)
				{
					Replace(text);
				}
			}
		}
		
		void Replace(TextMeshProUGUI text)
		{
			if (!text)
				{ return; }
			// Works on a copy and writes back once at the end; since placeholders are consumed, a
			// later call only substitutes again if the localization group restores the template
			// first.
			string newText= text.text;
			newText=newText.Replace("[SchoolName]", Module<SchoolModule>.Instance.SchoolName);
			// With no president the value is null, and string.Replace with a null value removes
			// the placeholder; [MostMajor] below behaves the same way when no major was found.
			newText=newText.Replace("[PresidentName]", Module<PresidentModule>.Instance.President?.Name);
			
			newText=newText.Replace("[ClassCount]", Module<StatisticsModule>.Instance.buildClassCount.ToString());
			newText=newText.Replace("[StaffCount]", Module<StatisticsModule>.Instance.hireStaffCount.ToString());

			newText=newText.Replace("[Year]", Module<TimeModule>.Instance.Year.ToString());
			newText=newText.Replace("[Day]", Module<TimeModule>.Instance.YearDay.ToString());

			newText=newText.Replace("[GraduatesTimes]", Module<StatisticsModule>.Instance.graduateTimes.ToString());
			newText=newText.Replace("[GraduatesCount]", Module<StatisticsModule>.Instance.graduatesCount.ToString());
			newText=newText.Replace("[ExamCount]", Module<ExaminationModule>.Instance.ExamCount.ToString());
			newText=newText.Replace("[ExamGoodCount]", Module<StatisticsModule>.Instance.examGoodCount.ToString());
			
			
			newText=newText.Replace("[MajorAchieveCount]", majorAchieveCount.ToString());
			newText=newText.Replace("[MostMajorCount]", mostMajorCount.ToString());
			newText=newText.Replace("[MostMajor]", mostMajor?.GetName());
			
			// Held land count minus one; e.g. 4 held lands print 3.
			newText=newText.Replace("[BuyLand]", (Module<MapModule>.Instance.MaplandSubModule.PlayerHoldLands.Count - 1).ToString());
			// The same filtered sources are counted twice: once in full, and once for stakes of at
			// least 0.8.
			var ssGoodRS = Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.Values
			   .Where(ss => ss.playerHasStake);
			newText = newText.Replace("[StudentSourceCount]", ssGoodRS.Count().ToString());
			newText = newText.Replace("[SourceGoodRelationship]",
				ssGoodRS.Count(ss => ss.playerStake >= 0.8f).ToString());
			// Counts the map facilities whose facility type ID equals 8200.
			newText=newText.Replace("[WonderCount]", Module<MapModule>.Instance.FacilitySubModule.MapFacilities.Values
				.Count(f => f.Facility.facilityType.FacilityTypeID == 8200).ToString());
			
			newText=newText.Replace("[ClubCount]", Module<ClubModule>.Instance.BuildClubCount.ToString());
			newText=newText.Replace("[ClubChampionCount]", Module<StatisticsModule>.Instance.clubChampionCount.ToString());
			newText=newText.Replace("[ClubComments]", Framework.I18nMgr.GetText("做得好！"));

			
			newText=newText.Replace("[EarthquakeCount]", Module<StatisticsModule>.Instance.earthquakeCount.ToString());
			newText=newText.Replace("[FireCount]", Module<StatisticsModule>.Instance.fireCount.ToString());
			newText=newText.Replace("[PunishmentCount]", Module<StatisticsModule>.Instance.punishmentCount.ToString());
			// Three tiers: up to 20 punishments, 21 to 100, and above 100; e.g. 50 picks the
			// middle text.
			if (Module<StatisticsModule>.Instance.punishmentCount <= 20)
			{
				newText=newText.Replace("[CommentPunishment]", Framework.I18nMgr.GetText("您真是一位宽以待人的校长，同学们一定很欣赏您的大度！"));
			}
			else if (Module<StatisticsModule>.Instance.punishmentCount <= 100)
			{
				newText=newText.Replace("[CommentPunishment]", Framework.I18nMgr.GetText("您真是一位赏罚分明的校长，大家向来都很认可你的判断！"));
			}
			else
			{
				newText=newText.Replace("[CommentPunishment]", Framework.I18nMgr.GetText("您真是一位严格的校长，您一定树立了极高的威信！"));
			}
			
			// A highestExamRank of 3 or less picks the first text; e.g. 5 picks the second.
			if (Module<StatisticsModule>.Instance.highestExamRank <= 3)
			{
				newText=newText.Replace("[CommentExamRank]", Framework.I18nMgr.GetText("您的学校真是当之无愧的顶尖名校呀！"));
			}
			else
			{ 
				newText=newText.Replace("[CommentExamRank]", Framework.I18nMgr.GetText("虽然还有进步空间，但这已经是非常难得的成绩了！"));
			}
			// Summed completions over graduates; it stays 0 with no graduates, which avoids
			// dividing by zero and picks the lowest tier. E.g. 45 over 50 gives 0.9 (top tier),
			// and 40 over 50 gives 0.8 (middle tier).
			float achievePercent = 0;
			if (Module<StatisticsModule>.Instance.graduatesCount > 0)
			{
				achievePercent = (float)majorAchieveCount/Module<StatisticsModule>.Instance.graduatesCount;
			}
			if (achievePercent >= 0.9)
			{
				newText = newText.Replace("[CommentAchievement]",
					Framework.I18nMgr.GetText("同学们都能成为想成为的人，没有什么比这更让人高兴的事了！"));
			}
			else if (achievePercent >= 0.7)
			{ 
				newText=newText.Replace("[CommentAchievement]", Framework.I18nMgr.GetText("许多同学在这里实现梦想，真是太好了。"));
			}
			else
			{
				newText=newText.Replace("[CommentAchievement]", Framework.I18nMgr.GetText("相信以后会有更多人在这里实现梦想。"));
			}
			
			newText=newText.Replace("[SolveProblem]", Module<StatisticsModule>.Instance.solveViciousEventCount.ToString());
			
			// Turns the two-character sequence backslash-n in the template into a TextMeshPro <br>
			// line break.
			newText=newText.Replace("\\n", "<br>");
			
			text.text = newText;
			return;
		}
	}
}
