/*
 * Shows the school's purple star total and its building, outside and facility parts as text when
 * RefreshData is called.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;

public class UIPurpleStarTips : MonoBehaviour
{
	private Transform scoreRoot;

	public TextMeshProUGUI currentScore;

	public TextMeshProUGUI buildingScore;

	public TextMeshProUGUI outsideScore;

	public TextMeshProUGUI facilityScore;

	/// <summary>
	/// Reads each count from the school module on every call; the text does not update between
	/// calls.
	/// </summary>
	public void RefreshData()
	{
		int starCount = Module<SchoolModule>.Instance.purpleStar;
		currentScore.text = starCount.ToString();
		buildingScore.text = Module<SchoolModule>.Instance.purpleStar_Building.ToString();
		outsideScore.text = Module<SchoolModule>.Instance.purpleStar_Outside.ToString();
		facilityScore.text = Module<SchoolModule>.Instance.purpleStar_Facility.ToString();
	}
}
