/*
 * Only holds the background, icon, text and tooltip references that other code fills.
 */
using FrameworkNs;
using ProjectSchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScheduleEventBlock : MonoBehaviour
{
	public Image BG;
    public Image icon;
	public TextMeshProUGUI Text;
	public TipsBlock tips;
}
