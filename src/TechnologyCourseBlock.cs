/*
 * Tips block for a course that shows its large icon, the course background colour and an optional
 * name label. The hover tip is the course name, and it is null until SetData runs.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;

public class TechnologyCourseBlock : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image typeBG;
    public TextMeshProUGUI nameText;
    Course current;
    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        if (current != null)
        {
            return TipsUtility.GetTextTips(current.GetCourseName());
        }
        return null;
    }

    public void SetData(Course item)
    {
        current = item;
        // The large icon, iconBig, is used here rather than a small one.
        this.icon.sprite = item.iconBig;
        typeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_course;
        if (nameText)
        {
            nameText.text = item.GetCourseName();
        }
    }
}
