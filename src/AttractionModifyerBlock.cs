/*
 * Shows one satisfaction modifier as a row with its reason text, its signed modify value, and good
 * or bad colors, and gives a text tooltip built from the modifier's info through the tips
 * interface.
 */
using FrameworkNs;
using Helpers2;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AttractionModifyerBlock : MonoBehaviour, I_Tipsable
{
	public TextMeshProUGUI modifyerName;
	public TextMeshProUGUI effect;
	public Image BG;

    public SatisfactionModifyerConfig current;
    public float currentValue;

    /// <summary>
    /// The good or bad choice uses the config's own modify value, not the value passed in, and zero
    /// falls into the good branch. With the "+#;-#;0" format, 5 shows as "+5", -3 as "-3" and 0 as
    /// "0".
    /// </summary>
    public void SetData(SatisfactionModifyerConfig current, float value)
    {
        currentValue = value;
        this.current = current;
        modifyerName.text = current.GetReason(currentValue).ToString();
        if (current.GetmModifyValue() < 0)
        {
            effect.text = current.GetmModifyValue().ToString("+#;-#;0");
            effect.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            BG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
        }
        else
        {
            effect.text = current.GetmModifyValue().ToString("+#;-#;0");
            effect.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            BG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
        }
    }


	public void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public bool Tipsable => true;
	/// <summary>
	/// Reads the config stored by SetData, so SetData must run before a tooltip is requested.
	/// </summary>
	public GameObject GetTipsData()
	{
		return TipsUtility.GetTextTips(current.GetInfo());
	}
}
