/*
 * One entry in the festival picker: SetData keeps the festival so the select panel can read it
 * back, and shows its localized title and icon.
 */
using FrameworkNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class FestivalOption : MonoBehaviour
	{
		public FestivalConfig festival { get; private set; }
		

		
		public TextMeshProUGUI titleText;
		public Image icon;
		public TabTitle tabTitle;

		public void SetData(FestivalConfig festival)
		{
			this.festival = festival;
			
			titleText.text = festival.titleI18n.GetText();
			icon.sprite = festival.icon;
		}
		
	}
}
