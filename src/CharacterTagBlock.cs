/*
 * Displays a character tag's name and optional icon, filled either from a CharacterTagItem or
 * straight from a Tag. For hover tooltips it builds a TagTips from the stored tag.
 */
using System;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
#nullable enable
public class CharacterTagBlock : MonoBehaviour, I_Tipsable,IPointerEnterHandler
{
    public Button btn;
    public TMPro.TextMeshProUGUI TagName;
    public Image? TagIcon;
    private ProjectSchoolNs.TagBuffNs.Tag? item;

    public bool Tipsable => true;


    public GameObject GetTipsData()
    {
        var tips = ObjectTable.GetUIDataInstanceComponment<TagTips>();
        // Exceptions from SetData are logged rather than thrown, so a tip object is still returned
        // even when its data could not be filled.
        try
        {
            tips.SetData(item);
        }
        catch (Exception e)
        {
            //屏蔽由异步引起的，数据不存在的问题
            Debug.LogException(e);
        }
        return tips.gameObject;
    }

    public void SetData(CharacterTagItem item)
    {
        this.item = item.Tag;
        if (TagIcon)
        {
            TagIcon.sprite = item.Tag.tagIcon;
        }
        TagName.text = item.Tag.GetTagName();

    }
    public void SetData(ProjectSchoolNs.TagBuffNs.Tag tag)
    {
        item = tag;
        if (TagIcon)
        {
            TagIcon.sprite = tag.tagIcon;
        }
        TagName.text = tag.GetTagName();
    }

    /// <summary>
    /// Pointer-enter is passed on to the nearest PanelEvent above, if there is one, so that parent
    /// reacts as if it were hovered.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        var parent = GetComponentInParent<PanelEvent>();
        if (parent != null)
            parent.OnPointerEnter(eventData);

    }
}
