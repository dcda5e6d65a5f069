/*
 * Fills a character widget with a student's origin: the character and area sprites from the
 * student source config, and a localized prefix followed by the site name. For non-students only
 * the base SetData runs.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class AmbitionSourceModule : UIInfoWidget<Character>
	{
		[SerializeField] private Image       characterIcon;
		[SerializeField] private Image       areaIcon;
		[SerializeField] private TextMeshProUGUI sourceNameTxt;

		public override void SetData(Character data)
		{
			base.SetData(data);
			if (data.Job is not Student student)
			{
				return;
			}

			characterIcon.sprite = student.studentSource.config.characterPost;
			areaIcon.sprite      = student.studentSource.config.BGPost;
			sourceNameTxt.text   = Framework.I18nMgr.GetText("来自<color=#C85AB4>") + student.studentSource.config.siteNameI18n.GetText();
		}
	}
}
