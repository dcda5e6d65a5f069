/*
 * Fills a tooltip for a character custom property: the name comes from the property type and the
 * value is shown as a percentage, with a description only for config-backed float properties.
 */
using TMPro;
using UnityEngine;

using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs;

/// <summary>
/// Buff提示
/// </summary>
public class CustomPropertiesTips : UIPanelBase
{
    public TextMeshProUGUI PropertyName;
    public TextMeshProUGUI Value;
    public TextMeshProUGUI Describe;

    public void SetData(ICharacterCustomProperty CurProperty)
    {
        PropertyName.text = TextTable.CustomPropertyTypeText(CurProperty.PropertyType);

        if (CurProperty is CommonCharacterConfigProperty_Float curProperty)
        {
            CustomPropertyConfigBlock block = curProperty.config;
            // The value is a fraction; "N" gives two decimals with group separators, so 0.125
            // shows as 12.50%.
            Value.text = (100 * curProperty.valueToDisplay).ToString("N") + "%";
            Describe.text = block.description.GetText();
        }
        else if (CurProperty.Value is float value)
        {
            Value.text = (100 * value).ToString("N") + "%";
        }
        else
        {
            // Any other value is converted to float and printed without the "N" format.
            Value.text = (100f * System.Convert.ToSingle(CurProperty.Value)).ToString() + "%";
        }
    }
}
