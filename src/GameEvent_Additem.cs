/*
 * Describes an obsolete event that grants a game item to the school bag a set number of times. It
 * exposes the count as its value and the item's name and icon for display. Register also records
 * the item and count in a DynamicPorperty.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Common;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

[Obsolete("Use SchoolBagModule")]
public class SchoolBagManager
{
    [Obsolete("Move To ProjectSchoolNs.SchoolBagModule.GameEvent_Additem")]
    public class GameEvent_Additem : GameEvent
    {
        public GameItem item;
        public int count;
        public override int GetValue() => count;

        public override void SetValue(object value)
        {
            try
            {
                // Convert.ToInt32 takes strings and numeric types. If conversion throws, the
                // exception is logged and count keeps its previous value.
                count = Convert.ToInt32(value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override string GetText() => item.GetName();

        public override Sprite GetIcon() => item.Icon;

        public override void Invoke()
        {
            // AddItem runs once per unit, so a count of 3 adds the item three times and a zero or
            // negative count adds nothing.
            for (var i = 0; i < count; i++)
            {
                FrameworkNs.Module<SchoolBagModule>.Instance.AddItem(item, true);
            }
        }

        public override string getEventName => $"{item.GetName()}x{count}";

        public override void Register(DynamicPorperty property)
        {
            if (property.TryGetValue("item list", out var propertyObject))
            {
                // The entry is used only when its value is a Dictionary<GameItem, int>; any other
                // value is ignored.
                if (propertyObject.value is Dictionary<GameItem, int> dic)
                {
                    dic.AddValue(item, count);
                }
            }
        }
    }
}
