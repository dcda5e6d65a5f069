/*
 * Shows a student source candidate's site name, picture and target major, and registers its object
 * under an alias for as long as it lives.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class StudentSourceCandidateBlock : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		public Image icon;
		public TargetMajorUIBlock majorBlock;
		public Toggle toggle;

		private string alias;

		public void SetData(StudentSourceInstance studentSource)
		{
			this.nameText.text = studentSource.config.siteNameI18n.GetText();
			this.icon.sprite = studentSource.config.characterPost;
			majorBlock.SetData(studentSource.targetMajor);
			
			// Every block registers under the same alias, and OnDestroy removes it with that
			// alias.
			alias = "StudentSourceCandidateBlock";
			SceneObjectLibrary.AddAliasEntities(alias, this.gameObject);
		}

		private void Update()
		{
			// Each frame, the toggle state is mirrored into selected or deselected visuals by
			// calling OnSelect or OnDeselect with no event data.
			if (toggle.isOn)
			{
				toggle.OnSelect(null);
			}
			else
			{
				toggle.OnDeselect(null);
			}
		}

		private void OnDestroy()
		{
			SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
		}
	}
}
