/*
 * Lets an item apply an effect to a pair of targets: using it passes this config and the item to
 * the shared link selection releaser and starts it. Each of the two targets has its own map layer
 * and condition field, numbered 1 and 2.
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
    /// 使用连线选择器选择两个目标。  
    /// </summary>
    public class LinkSelectEffect : GameItemFuncation
    {
        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            GlobalToolsModule.linkSelectionReleaser.SetEffect(this,item);
            GlobalToolsModule.linkSelectionReleaser.StartBuild();
        }

        public float Range;
        public FollowableLinkEventEffect[] Effect;
        public GameObject FxEffect;
        public MapLayer targetLayer1;
        public ConditionSelecterV2 condition1;
        public MapLayer targetLayer2;
        public ConditionSelecterV2 condition2;
    }
}
