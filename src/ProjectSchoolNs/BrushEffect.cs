/*
 * Lets an item act as a brush: using it passes this config and the used item to the shared brush
 * releaser in GlobalToolsModule and starts it. The releaser receives the range, snap, count and
 * effect fields below as part of this config.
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
    /// 画笔功能
    /// </summary>
    public class BrushEffect : GameItemFuncation
    {
        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            GlobalToolsModule.brushReleaser.SetEffect(this,item);
            GlobalToolsModule.brushReleaser.StartBuild();
        }

        public float Range;
        public float snap;
        public int maxCount;
        public PositionEventEffect[] Effect;
        public GameObject FxEffect;
    }
}
