/*
 * Fills a name label and a points label, either from a furniture with a positive score, from a
 * signed number, or from given text and color.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FurnitureScoreBlock : MonoBehaviour
{
	public TextMeshProUGUI FurnitureName;
	public TextMeshProUGUI RequirementPoints;

    public void SetData(PlaceableBase placeableBase, int totalScore)
    {
        FurnitureName.text = placeableBase.GetFurnitureName();

        RequirementPoints.text = "+"+totalScore.ToString();
    }

	public void SetData(string name, float value)
	{
		FurnitureName.text = name;
		// Zero or nearly zero clears the points and uses white; otherwise -2.5 shows "-2.5" in the
		// bad color and 3 shows "+3" in the good color.
		if (value == 0 || Mathf.Approximately(value,0))
		{
			RequirementPoints.text = string.Empty;
			RequirementPoints.color = Color.white;
		}
		else
		{
			RequirementPoints.text = value >0 ? $"+{value}" : $"-{Mathf.Abs(value)}";
			RequirementPoints.color = value >0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
		}
	}

	public void SetData(string name, string value, Color color)
	{
		FurnitureName.text = name;
		RequirementPoints.text = value;
		RequirementPoints.color = color;
	}
}
