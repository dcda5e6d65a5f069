/*
 * Picks one item at random from a configured pool, unlocks it, and records it on the mission's
 * dispatch task when the unlock succeeds.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    public class UnlockRandomItemNode : MissionActionNode
    {
        public ItemPoolConfig pool;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The seed comes from the current tick count cast to int, so each run reseeds
            // UnityEngine.Random.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            var item=ProbabilityTool.GetRandomOne(pool.pool);
            if (Module<GameItemModule>.Instance.UnlockItem(item))
            {
                var task = DispatchTask.GetTask(this.CurrentMission);
                // Missions without a dispatch task still unlock the item but record nothing.
                if (task!=null)
                {
                    task.unlockedItem = item;
                }
            }
        }
    }
}
