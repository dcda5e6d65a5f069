/*
 * Tip source that always allows tips; it creates the student satisfaction tip panel from the
 * object table and destroys that panel when asked.
 */
using Zennerix;
using UnityEngine;
using UnityEngine.EventSystems;

public class StudentSatisfactionTips : MonoBehaviour, I_Tipsable
{
    public bool Tipsable => true;

    public GameObject GetTipsData()
    {
        return ObjectTable.GetUIDataInstanceComponment<SatisfactionPanelTips_Student>("ValueModifyerShower_StudentSatisfaction").gameObject;
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }
}
