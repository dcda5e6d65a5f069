/*
 * Gives the player count copies of an item, either right away or when the current mission closes.
 * It also records the gift in the mission's "item list" property when that property holds an item
 * dictionary. The same node serves as a displayable reward: it builds an EffectBar from a UI
 * template and reports the item's name, count and icon to it.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 添加背包物品
    /// </summary>
    public class AddBagItem : MissionActionNode, I_Effect, I_DisplayableItem, I_Tipsable, I_EffectNode
    {
        public GameItem addItem;
        public int count = 1;
        public bool delayed = false; //是否延迟到任务结束的时候发放

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // A delayed node subscribes Act to the mission's close event. Each trigger adds one
            // more subscription, so each one is paid out when the mission closes.
            if (delayed)
            {
                CurrentMission.OnMissionClose += Act;
            }
            else
            {
                Act();
            }

        }

        /// <summary>
        /// 发放
        /// </summary>
        private void Act()
        {
            // Items are added one at a time, count times. A count of 0 or less adds none but still
            // passes count to the item list.
            for (int i = 0; i < count; i++)
            {
                //偷偷增加,UI内统计
                Module<SchoolBagModule>.Instance.AddItem(addItem
                    , true
                    );
            }

            // Only a property whose value is a Dictionary<GameItem, int> is updated; any other
            // value under the key is left alone.
            if (CurrentMission.porperty.TryGetValue("item list", out var value))
            {
                if (value.value is System.Collections.Generic.Dictionary<GameItem, int> dic)
                {
                    dic.AddValue(addItem, count);
                }
            }
        }
        public GameObject CreateUIItem(Transform root, string templete = null)
        {
            EffectBar effectBar;
            // Without a template name, the CommonRewardBlock template is used.
            if (!string.IsNullOrEmpty(templete))
            {
                effectBar = ObjectTable.GetUIDataInstanceComponment<EffectBar>(templete, UILayer.MiddleUI, root);
            }
            else
            {
                effectBar = ObjectTable.GetUIDataInstanceComponment<EffectBar>("CommonRewardBlock", UILayer.MiddleUI, root);
            }

            effectBar.SetData(this);
            return effectBar.gameObject;
        }
        public string GetText()
        {
            // Shows the name and count, e.g. a count of 3 gives the item name followed by +3.
            return $"{addItem.GetName()}+{count}";
        }
        public int GetValue()
        {
            return count;
        }

        public float GetPriority()
        {
            return 0;
        }

        public Sprite GetIcon()
        {
            return addItem.Icon;
        }

        public int GetPeopleCount()
        {
            return 0;
        }

    }
}
