/*
 * Places a milestone tag along a slider rect at the given fraction and at its vertical centre,
 * shows the count and toggles the rich marker.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MilestoneTagUI : MonoBehaviour
{
	public TextMeshProUGUI counter;
	public Image richMark;

	public void setData(Rect sliderRect, float value, int count, bool isRich)
	{
		float positionX = Mathf.Lerp(sliderRect.xMin, sliderRect.xMax, value);
		float positionY = Mathf.Lerp(sliderRect.yMin, sliderRect.yMax, 0.5f) ;
		transform.localPosition = new Vector3(positionX,positionY,0);
		counter.text = count.ToString();
		richMark.gameObject.SetActive(isRich);
	}
}
