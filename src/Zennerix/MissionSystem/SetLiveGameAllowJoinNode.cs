/*
 * Copies the node's allowJoin flag onto LiveGamePlayModule's AllowJoin when the node runs; the
 * flag defaults to false, so an unconfigured node turns joining off.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.MissionNs;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 可以穿搭加入直播的节点,详情看LiveGamePlayModule 的 AllowJoin属性
    /// </summary>
    public class SetLiveGameAllowJoinNode : MissionActionNode
    {
        [SerializeField] private bool allowJoin = false;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var liveModule = Module<LiveGamePlayModule>.Instance;
            liveModule.AllowJoin = allowJoin;
        }
    }
}
