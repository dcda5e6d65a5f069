/*
 * One debug row for a custom property: it shows the property's type, value, InfectIntensity and
 * isDestroy flag, and its button marks the property destroyed.
 */
using UnityEngine;
using FrameworkNs.UtilitiesNs;
using TMPro;
using UnityEngine.UI;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;

public class CharacterCustomPropertiesBlock : MonoBehaviour
{

    public ICharacterCustomProperty itemValue;
    public CharacterEntity character;

    public TextMeshProUGUI Pname;
    public TextMeshProUGUI value;
    public TextMeshProUGUI InfectIntensity;
    public TextMeshProUGUI isDestroy;
    public Button remove;

    public void SetData(ICharacterCustomProperty itemValue, CharacterEntity character)
    {
        this.itemValue = itemValue;
        this.character = character;
        Pname.text = itemValue.PropertyType.ToString();
        if (itemValue.Value is float v)
        {
            // The "N" format groups thousands and uses the culture's number decimal digits; for
            // example, 1234.5 shows as 1,234.50 under en-US.
            value.text = v.ToString("N");
        }
        else
            value.text = itemValue.Value.ToString();
        InfectIntensity.text = itemValue.InfectIntensity.ToString();
        isDestroy.text = itemValue.isDestroy.ToString();
        remove.onClick.RemoveAllListeners();
        remove.onClick.AddListener(Remove);
    }

    private void Remove()
    {
        // Only sets the flag; the isDestroy label keeps the text that SetData wrote.
        itemValue.isDestroy = true;
    }
}
