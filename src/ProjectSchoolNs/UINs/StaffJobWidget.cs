/*
 * Shows a character's job icon and job name. SetData returns early when given the character it
 * already holds, so repeated calls do not reload either.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.UINs
{
	public class StaffJobWidget : UIInfoWidget<Character> {
		public TextMeshProUGUI catgoryText;
		public UnityEngine.UI.Image catgoryIcon;
		public override void SetData(Character data) {
            if (this.data == data) return;
			base.SetData(data);
			catgoryIcon.sprite = data.Job.GetJobIcon( SpriteTable.Size.small );
			catgoryText.text = data.Job.JobName;
		}
	}
}
