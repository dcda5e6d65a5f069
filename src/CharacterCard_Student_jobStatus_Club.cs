/*
 * Fills a student card with club figures: managing ability, club talent, score and club job.
 * SetData stores the character and subscribes RefreshData to the five-minute time event so the
 * figures stay current, and OnDestroy unsubscribes. It does not call the base SetData, so
 * selection and red point stay as they were.
 */
using Sirenix.OdinInspector;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCard_Student_jobStatus_Club : CharacterCardV2
{
	public TextMeshProUGUI CharacterName;
	public TextMeshProUGUI managingAbility;
	
	public TextMeshProUGUI clubTalent;
	public TextMeshProUGUI clubScore;
	public TextMeshProUGUI clubJobState;
	
	public Image iconBg;
	public override void SetData(CharacterEntity character)
	{
		curCharacter = character;
		if (curCharacter != null)
		{
			// Removing before adding keeps RefreshData subscribed once when the card gets a new
			// character.
			Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
			CharacterName.text = curCharacter.CharacterInfo.CharacterName;
			this.icon.sprite = character.CharacterInfo.Icon;
		}

		Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshData);
		RefreshData();

		if (iconBg != null && character != null && character.Job.JobType == CharacterJobType.student)
		{
			// Only students get a grade colour; for anyone else the background keeps its colour.
			iconBg.color =
				ColorPlatteUtil.GetGradeColor(((Student) curCharacter.Job).Level);
		}
	}

	private void OnDestroy()
	{
		if (curCharacter != null)
		{
			Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
		}
	}

	private void RefreshData()
	{
		if (curCharacter == null) return;
		
		managingAbility.text = curCharacter.Job.GetAbilityValueText(StaffAbilityType.ManagingAbility);

		ClubBase viewClub = Module<ClubModule>.Instance.GetCurrentSelected();
		// Falls back to the club shown on the dynamic ability card when the club module has none
		// selected.
		if (viewClub == null&&CharacterClubAbilityCard_DynPPT.viewclub!=null)
		{
			viewClub = CharacterClubAbilityCard_DynPPT.viewclub;
		}

		// Students with a club membership use its stored talent and score. Everyone else gets
		// talent computed from the viewed club's config and power from their club data, which
		// stays 0 when no ability data exists.
		if (!(curCharacter is {Job: Student student} && student.clubMember!=null))
		{
			// 这里不区分是否为社长都可以以这样计算，但如果直接从成员读取数据=0时会预测出一个非0
			if (viewClub != null)
			{
				this.clubTalent.text = viewClub.ClubConfig.CalculateTalent(curCharacter.CharacterInfo).Percent();
			}

			float power = 0;
			// Only students have club data; the viewed club may be null here.
			if (curCharacter.Job is Student curStudent)
			{
				StudentClubData data = curStudent.GetClubData(viewClub);
				if (data.ability != null)
				{
					power = data.ability.power;
				}
			}

			this.clubScore.text = power.ToString();
		}
		else
		{
			// 社团实现了持久化的talent,score(power)
			this.clubTalent.text = student.clubMember.talent.Percent();
			this.clubScore.text = student.clubMember.scoreFloat + "";
		}
		
		// This check guards the whole if/else below. Characters with a club job name show it in
		// the normal colour; the rest show the not-in-club text in the good colour.
		if(clubJobState)
		if (curCharacter.CharacterInfo.Job is { } profession &&
		    profession.TryGetJobName(JobNumber.Club, out var jobname))
		{
			this.clubJobState.text = jobname;
			this.clubJobState.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
		}
		else
		{
			this.clubJobState.text = DataManager.I18nMgr.GetText("未加入社团");
			this.clubJobState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
		}
	}
}
