/*
 * Rebuilds the tag, badge and buff blocks under TagRoot on every SetData, after destroying the
 * previous children. Each block prefab is looked up by a key built from the tag's or buff's
 * tagType. ShowBadge chooses between badge-only and non-badge-only output. When nullObject is set,
 * it and TagRoot toggle on whether any badge tag exists. Otherwise, the whole widget hides when no
 * tag or buff entry was processed.
 */
using System.Linq;
using FrameworkNs.UINs;

using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using Zennerix;
using CydaLin;

public class CharacterTagWidget : UIInfoWidget<Character>
{
    public bool ShowTag = true;
    public bool ShowBuff = true;

    public bool hideWhenEmpty = false;
    public RectTransform TagRoot;

    [Header("没有徽章时的空节点")]
    public GameObject nullObject;
    [Header("显示徽章")]
    public bool ShowBadge = false;

    public bool isInRecruitPanel = false;

    public override void SetData(Character data)
    {
        base.SetData(data);

        TagRoot.DestoryAllChild();
        
        var hasTag = false;

        if (ShowTag)
        {
            if (data.Tags?.Count > 0)
            {
                if (nullObject != null)
                {
                    // This toggle depends only on badges existing, even when ShowBadge is false
                    // and only non-badge tags are drawn.
                    if (data.Tags?.Count(t => t.Value.Tag.IsBadge) > 0)
                    {
                        nullObject.SetActive(false);
                        TagRoot.gameObject.SetActive(true);
                    }
                    else
                    {
                        nullObject.SetActive(true);
                        TagRoot.gameObject.SetActive(false);
                    }
                }
                foreach (var (_, value) in data.Tags)
                {
                    // Tags hidden in the recruit panel are skipped before hasTag is set, so they
                    // do not keep the widget visible.
                    if (isInRecruitPanel && value.Tag.hideInStudentRecruitPanel)
                    {
                        continue;
                    }
                    if (ShowBadge && value.Tag.IsBadge)
                    {
                        ObjectTable.GetUIDataInstance($"BadgeBlock_{value.Tag.tagType}",UILayer.MiddleUI, TagRoot).
                        GetComponent<CharacterTagBlock>()
                        .SetData(value);
                    }

                    if (!ShowBadge && !value.Tag.IsBadge)
                    {
                        ObjectTable.GetUIDataInstance($"TagBlock_{value.Tag.tagType}", UILayer.MiddleUI, TagRoot).
                        GetComponent<CharacterTagBlock>()
                        .SetData(value);
                    }

                    // hasTag is set for every remaining tag, including one that neither branch
                    // above drew.
                    hasTag = true;
                }
            }
        }

        if (ShowBuff)
        {
            if (data.Buffs?.Count > 0)
            {
                foreach (var item in data.Buffs)
                {
                    ObjectTable.GetUIDataInstance($"BuffBlock_{item.BuffData.tagType}", UILayer.MiddleUI, TagRoot).
                            GetComponent<CharacterBuffBlock>()
                            .SetData(item);
                    hasTag = true;
                }
            }


        }

        // With a nullObject assigned, the widget stays active and the placeholder shows the empty
        // state instead.
        if (nullObject == null)
        {
            gameObject.SetActive(hasTag);
        }

        
        
    }
}
