/*
 * Shows one recruitable staff candidate and decides whether the recruit button may act. When the
 * card's data changes, BeforeChangeData removes the old candidate's alias names and
 * AfterChangeData adds the new ones. AfterChangeData also picks the teacher or other-staff
 * sub-module, which Check, RecruitCharacter, OnClickDelete and TryGetRedPoint all use. RefreshUI
 * fills the widgets. Check then recomputes canRecruit, both during the refresh and on every school
 * money change while the card is enabled. CheckCanRecruit reports that cached value.
 */
#nullable enable
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable
namespace ProjectSchoolNs.UINs
{
	public class StaffRecruitCard : RecruitCard
	{
		[SerializeField]
		private CharacterIconAndProfileWidget characterIconAndProfile = null!;

		[SerializeField]
		private TeacherAbilityWidgetV2 teacherAbilityPropertyWidget = null!;
		
		[SerializeField]
		private StaffAbilityWidget staffAbilityWidget = null!;

		[SerializeField]
		private StaffCertificateWidget teacherCertificateWidget = null!;

		[SerializeField]
		private StaffJobWidget teacherCatgoryWidget = null!;
		
		[SerializeField]
		private TextMeshProUGUI commissionText = null!;

		[SerializeField]
		private TextMeshProUGUI salaryText = null!;
		
		[SerializeField]
		private GameObject contentGo = null!;
		
		[SerializeField]
		private TextMeshProUGUI levelText = null!;
		
		[SerializeField]
		private Image levelBG = null!;
		
		[SerializeField]
		private Image typeBG = null!;

		[SerializeField]
		private Image schoolLevelIcon = null!;

		[SerializeField]
		private TipsBlock schoolLevelNeedGo = null!;

		[SerializeField]
		private GameObject schoolLevelPassGo = null!;

		/// <summary>
		/// Cached result of Check: the commission is affordable and the school level is high
		/// enough.
		/// </summary>
		private bool canRecruit;
		
		private StaffRecruitSubModuleBase subModule = null!;

		protected override void OnClickDelete()
		{
			if (this.GenericData == null || this.GenericData.IsEmpty)
				return;
			this.subModule.RemoveStaff(this.GenericData.RecruitableCharacter, true);
		}

		protected override void BeforeChangeData(RecruitableUIInfo? oldData)
		{
			base.BeforeChangeData(oldData);
			if (oldData == null)
				return;
			if (oldData.IsEmpty)
				return;
			// For a character with Id 42 this gives "TeacherRecruitCard42" for the card and
			// "TeacherRecruitCard42_Btn" for its button.
			var teacherRecruitCard = "TeacherRecruitCard" + oldData.RecruitableCharacter.Character.Id;
			var teacherRecruit_Btn = "TeacherRecruitCard" + oldData.RecruitableCharacter.Character.Id + "_Btn";
			SceneObjectLibrary.RemoveAliasEntities(teacherRecruitCard, this.gameObject);
			SceneObjectLibrary.RemoveAliasEntities(teacherRecruit_Btn, this.recruitBtn.gameObject);
		}

		protected override void AfterChangeData(RecruitableUIInfo? newData)
		{
			if (newData != null && !newData.IsEmpty)
			{
				var teacherRecruitCard = "TeacherRecruitCard" + newData.RecruitableCharacter.Character.Id;
				var teacherRecruit_Btn = "TeacherRecruitCard" + newData.RecruitableCharacter.Character.Id + "_Btn";
				SceneObjectLibrary.AddAliasEntities(teacherRecruitCard, this.gameObject);
				SceneObjectLibrary.AddAliasEntities(teacherRecruit_Btn, this.recruitBtn.gameObject);

				// Assigned before the base call, so whatever that call leads to already uses the
				// sub-module that matches this candidate's job.
				this.subModule = newData.RecruitableCharacter.Character.Job is Teacher
					? Module<CharacterModule>.Instance.teacherRecruitSubModule
					: Module<CharacterModule>.Instance.otherStaffRecruitSubModule;
			}

			base.AfterChangeData(newData);
		}

		protected override void RefreshUI(RecruitableUIInfo? data)
		{
			base.RefreshUI(data);
			if (data == null)
				return;
			if (data.IsEmpty)
			{
				this.contentGo.SetActive(false);
				return;
			}

			// A job that is not Staff leaves contentGo in its previous state and fills nothing.
			if (!(data.RecruitableCharacter.Character.Job is Staff staff))
				return;
			this.contentGo.SetActive(true);
			characterIconAndProfile.SetData(data.RecruitableCharacter.Character);
			this.staffAbilityWidget.SetData(data.RecruitableCharacter.Character);
			teacherAbilityPropertyWidget.SetData(data.RecruitableCharacter.Character);
			this.teacherCertificateWidget.SetData(data.RecruitableCharacter.Character);
			this.teacherCatgoryWidget.SetData(data.RecruitableCharacter.Character);
			// A commission of 500 is shown as "-500".
			this.commissionText.text = "-" + staff.Commission;
			this.salaryText.text = "-" + staff.Salary;
			this.Check(0, MoneyUseType.bonus);
			// The Unity bool conversion lets the level display be left unassigned in the
			// Inspector; typeBG is guarded the same way.
			if ((bool)this.levelText)
			{
				this.levelText.text = $"{staff.staffRace.Rank}";
				this.levelBG.color = ColorPlatteUtil.GetFurnitureLevelColor(staff.staffRace.Rank);
			}

			if ((bool)this.typeBG)
				typeBG.sprite = staff.typeBG;
		}

		protected override bool TryGetRedPoint(RecruitableUIInfo? data, out string? nodeFullName)
		{
			if (data == null || data.IsEmpty || this.subModule == null)
				return base.TryGetRedPoint(data, out nodeFullName);
			// redPointKey is used as a format string whose {0} is filled with the candidate's Id.
			nodeFullName = string.Format(
				this.subModule.redPointKey,
				data.RecruitableCharacter.Character.Id.ToString());
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Module<SchoolModule>.Instance.onMoneyChange += this.Check;
			SceneObjectLibrary.AddAliasEntities("TeacherRecruitCard", this.recruitBtn.gameObject);
		}

		protected override void OnDisable()
		{
			// Unsubscribes before base.OnDisable, which mirrors OnEnable running its base call
			// first.
			Module<SchoolModule>.Instance.onMoneyChange -= this.Check;
			SceneObjectLibrary.RemoveAliasEntities("TeacherRecruitCard", this.recruitBtn.gameObject);
			base.OnDisable();
		}

		protected override void RecruitCharacter()
		{
			this.subModule.RecruitStaff(this.GenericData.RecruitableCharacter);
		}

		private void Check(int count, MoneyUseType usetype)
		{
			if (this.GenericData == null || this.GenericData.IsEmpty)
				return;
			if (!(this.GenericData.RecruitableCharacter.Character.Job is Staff staff))
				return;
			// Affordability is checked against the commission only. Great characters stop here, so
			// for them only money decides, and the level icon and tips are left untouched.
			this.canRecruit = Module<SchoolModule>.Instance.money >= staff.Commission;
			if (this.GenericData.RecruitableCharacter.Character.isGreat)
				return;
			var isModCharacter = this.GenericData.RecruitableCharacter.Character.IsModCharacter;
			// CultivatingAbility is excluded. With other abilities at 30 and 55, highestAbility is
			// 55.
			var highestAbility = staff.abilityDict.Where((pair => pair.Key != StaffAbilityType.CultivatingAbility)).Max((pair => pair.Value.Value));
			// The level is the 1-based position of the first generation level whose maxAbility
			// covers highestAbility; when none does, FirstIndexOf's result plus one is used as it stands.
			var index = subModule.recruitConfig.GenerationLevels.FirstIndexOf((l => l.maxAbility >= (double) highestAbility)) + 1;
			// With level maxAbility values 40, 60 and 80 and a highestAbility of 55, index is 2,
			// so a school at level 1 is too low. Mod characters skip this level rule.
			var levelTooLow = !isModCharacter && index > Module<SchoolModule>.Instance.schoolLv;
			this.canRecruit &= !levelTooLow;
			var recruitButtonEvent =
				this.recruitBtn.GetComponent<ButtonEvent>();
			var schoolLevelNeedButton = this.schoolLevelNeedGo.gameObject.GetComponent<Button>();
			var colors = schoolLevelNeedButton.colors;
			// The level icon and tip are always set. Only the button tip, the pass marker and the
			// colour depend on whether the level is too low.
			this.schoolLevelIcon.sprite = SpriteTable.GetSprite(ResourcesLoader.schoolLoopConfig.lvTable[index]!.bigIcon);
			this.schoolLevelNeedGo.OverrideTipsData = Framework.I18nMgr.GetFormartText("需要学校等级X才可招募", "需要学校等级{0}才可招募", index);
			if (levelTooLow)
			{
				recruitButtonEvent.OverrideTipsText = Framework.I18nMgr.GetFormartText("需要学校等级X才可招募", "需要学校等级{0}才可招募", index);
				this.schoolLevelPassGo.SetActive(false);
				colors.normalColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
			}
			else
			{
				recruitButtonEvent.OverrideTipsText = null;
				this.schoolLevelPassGo.SetActive(true);
				colors.normalColor = ColorPlatteUtil.GlobalTable.ModuleBG;
			}

			// Button.colors is a struct copy, so the edited block has to be assigned back.
			schoolLevelNeedButton.colors = colors;
		}

		protected override bool CheckCanRecruit()
		{
			return this.canRecruit;
		}
	}
}
