/*
 * Lets an item apply effects to one selected target: using it passes this config and the item to
 * the shared single selection releaser and starts it. The releaser gets the range, effect, layer
 * and condition fields below as part of this config.
 */
using System;


using Zennerix.GameItemSystem;
using Zennerix.MissionSystem;

using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;

using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 使用单个选择器选择游戏物品。  
    /// </summary>
    public class SingleSelectEffect : GameItemFuncation
    {
        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            GlobalToolsModule.singleSelectionReleaser.SetEffect(this,item);
            GlobalToolsModule.singleSelectionReleaser.StartBuild();
        }

        public float Range;
        public FollowableEventEffect[] Effect;
        public GameObject FxEffect;
        public MapLayer targetLayer;
        public ConditionSelecterV2 condition;
    }
}
