/*
 * Global condition that passes when the school bag holds an item whose template Id equals ItemId.
 * On failure it appends a localized requirement line naming the item, or its raw id when the item
 * module cannot resolve it. After deserialization, an ItemId of 0 is filled from the obsolete item
 * reference, so data that only set item still resolves to an id.
 */
using System;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

public class CheckGameItem : GlobalCondition, ISerializationCallbackReceiver
{
    [Obsolete]
    [HideInInspector]
    public GameItem item;
    [ItemSelector]
    public long ItemId;
    public override void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult)
    {
        if (Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem.Any(item => item.template.Id == ItemId))
        {
            conditionResult.IsPassed = true;
        }
        else
        {
            conditionResult.IsPassed = false;
            if (Module<GameItemModule>.Instance.TryGetGameItemById(ItemId, out var item))
            {
                conditionResult.Sb?.AppendLine(Framework.I18nMgr.GetFormartText("需要:{0}", "需要:{0}", item.GetName()));
            }
            else
            {
                conditionResult.Sb?.AppendLine(Framework.I18nMgr.GetFormartText("需要:{0}", "需要:{0}", ItemId));
            }
        }
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        if (this.ItemId == 0 && this.item != null)
        {
            this.ItemId = this.item.Id;
        }
    }
}
