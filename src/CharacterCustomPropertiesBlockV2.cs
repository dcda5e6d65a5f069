/*
 * Slider row for one custom property that also supplies hover tips. SetData stores the property
 * and picks the icon, and Update then copies the value onto the slider every frame. GetTipsData
 * builds a new CustomPropertiesTips for the property, and DestoryTipsData destroys that object.
 */
using ProjectSchoolNs;
using UnityEngine;
using FrameworkNs.UtilitiesNs;
using TMPro;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;



public class CharacterCustomPropertiesBlockV2 : MonoBehaviour, I_Tipsable
{

    public CharacterEntity character;
    ICharacterCustomProperty CurProperty;


    public SampleSlider slider;
    public Image icon;

    /// <summary>
    /// Always reports that tips can be shown.
    /// </summary>
    public bool Tipsable => true;

    private void Update()
    {
        if(CurProperty is CommonCharacterConfigProperty_Float floatProperty)
        {
            slider.value = floatProperty.valueToDisplay;
        }
        else
        {
            // For properties that are not float configs, Value is converted to float, so an int
            // value shows too.
            slider.value = System.Convert.ToSingle(CurProperty.Value);
        }
    }

    public void SetData(ICharacterCustomProperty property, CharacterEntity character)
    {

        this.CurProperty = property;
        this.character = character;

        if(CurProperty is CommonCharacterConfigProperty_Float floatProperty)
        {
            CustomPropertyConfigBlock block = floatProperty.config;
            // The icon falls back from the config's own icon to its service's icon, and then to no
            // sprite. The checks use Unity's object truth test, which is false for null or
            // destroyed assets.
            if (block.icon)
            {
                icon.sprite = block.icon;
            }
            else if(block.service)
            {
                icon.sprite = block.service.icon;
            }
            else
            {
                icon.sprite = null;
            }

            var val= floatProperty.valueToDisplay;
            slider.SetValue(val, false);
        }
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<CustomPropertiesTips>("CustomPropertiesTips");
        tips.SetData(CurProperty);
        return tips.gameObject;
    }
}
