/*
 * Tip source that always allows tips; it creates the staff satisfaction tip panel from the object
 * table and destroys that panel when asked.
 */
using Zennerix;
using UnityEngine;
using UnityEngine.EventSystems;

public class TeacherSatisfactionTips : MonoBehaviour,I_Tipsable
{
    public bool Tipsable =>true;
    public GameObject GetTipsData()
    {
       return ObjectTable.GetUIDataInstanceComponment<SatisfactionPanelTips_Staff>("ValueModifyerShower_TeacherSatisfaction").gameObject;
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }
}
