/*
 * Lets an item trigger a circular area effect: using it hands this config and the used item to the
 * shared area releaser in GlobalToolsModule and starts that releaser. The public fields below
 * travel to the releaser as part of this config.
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
    /// CircularAOE 功能  
    /// </summary>
    public class AOEEffect : GameItemFuncation
    {
        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            // SetEffect runs before StartBuild so the releaser starts with this effect and item.
            GlobalToolsModule.aOEItemReleaser.SetEffect(this,item);
            GlobalToolsModule.aOEItemReleaser.StartBuild();
        }

        public float Range;
        public PositionEventEffect[] Effect;
        public GameObject FxEffect;
    }
}
