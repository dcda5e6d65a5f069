/*
 * Defines the contract for UI elements that supply a hover tooltip. Its default members report the
 * element as tipsable and never dirty, and destroy the tooltip object when asked. A static helper
 * builds a plain text tooltip from a string.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Helpers2;
using Zennerix;

public interface I_Tipsable : UnityEngine.EventSystems.IEventSystemHandler
{
    /// <summary>
    /// Default interface members are reachable only through an I_Tipsable reference, and
    /// implementers can replace them.
    /// </summary>
    public bool Tipsable => true;

    public bool IsTipsDirty
    {
        get
        {
            return false;
        }
        set
        {
        }
    }
    GameObject GetTipsData();
    public void DestoryTipsData(GameObject destoryObject)
    {
        UnityEngine.Object.Destroy(destoryObject);
    }
}
public static class TipsUtility
{
    public static GameObject GetTextTips(this string data)
    {
        // Instantiates the "TextTips" UI object on the middle UI layer with no parent, then hands
        // the string to its TextTips component.
        var tips = ObjectTable.GetUIDataInstance("TextTips", UILayer.MiddleUI,null);
        tips.GetComponent<TextTips>().SetData(data);

        return tips;
    }


}
