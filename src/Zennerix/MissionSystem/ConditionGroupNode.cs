/*
 * Joins the condition nodes wired to its dynamic ports into one group and fires the onComplete
 * link each time the whole group becomes satisfied. SetEnable starts or ends every member, and
 * members call OnConditionChanged back whenever their satisfied state flips. The completed flag
 * blocks repeat firing until some member turns false again. It is saved with the enable and window
 * flags so that a reload does not fire the link again.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 任务条件组：动态端口连接若干条件节点。启用时启动这些条件，
    /// 全部满足时执行 onComplete 连接的动作；任务窗口按组显示条件
    /// </summary>
    public class ConditionGroupNode : MissionGraphNode
    {
        [Output(ShowBackingValue.Never, ConnectionType.Override)]
        public MissionActionLink onComplete;

        [SerializeField]
        private string conditionGroupName;

        [SerializeField]
        private bool enable = true;

        [SerializeField]
        private bool showInMissionWindow = true;

        private bool suppressNotify;
        private bool completed;

        /// <summary>
        /// 组名，设置时在任务图中按新名字登记；没有名字时用节点 id
        /// </summary>
        public string ConditionGroupName
        {
            get
            {
                if (string.IsNullOrEmpty(conditionGroupName))
                {
                    // The fallback name is stored on first read, so it stays fixed afterwards;
                    // e.g. a node id of 12 gives ConditionGroup12.
                    conditionGroupName = "ConditionGroup" + NodeId;
                }

                return conditionGroupName;
            }
            set
            {
                conditionGroupName = value;
                // Only a group inside a MissionGrph reports the rename.
                if (graph is MissionGrph mission)
                {
                    mission.ConditionGroupNameChanged(this);
                }
            }
        }

        public bool Enable => enable;

        public bool ShowInMissionWindow
        {
            get => showInMissionWindow;
            set => showInMissionWindow = value;
        }

        /// <summary>
        /// 启用或停用组内条件；notify 为 false 时（读档中）只恢复状态，不执行完成动作
        /// </summary>
        public void SetEnable(bool value, bool notify)
        {
            enable = value;
            // Starting members can call OnConditionChanged right away; this flag covers those
            // calls and the final check, and is reset afterwards.
            suppressNotify = !notify;
            using (FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<ConditionNode>>(out var conditions))
            {
                GetConditions(conditions);
                foreach (var condition in conditions)
                {
                    if (value)
                    {
                        condition.StartCondition();
                    }
                    else
                    {
                        condition.EndCondition();
                    }
                }
            }

            // A final check catches members that were already true, which raise no change while
            // starting because only flips are reported.
            OnConditionChanged();
            suppressNotify = false;
        }

        /// <summary>
        /// 组内连接着的条件节点
        /// </summary>
        public void GetConditions(List<ConditionNode> result)
        {
            foreach (var port in DynamicPorts)
            {
                foreach (var connection in port.GetConnections())
                {
                    // A condition reached through several ports is listed once.
                    if (connection.node is ConditionNode condition && !result.Contains(condition))
                    {
                        result.Add(condition);
                    }
                }
            }
        }

        public bool IsAllTrue()
        {
            using (FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<ConditionNode>>(out var conditions))
            {
                GetConditions(conditions);
                // An empty group never counts as satisfied, so it can never complete.
                if (conditions.Count == 0)
                {
                    return false;
                }

                foreach (var condition in conditions)
                {
                    if (!condition.IsTrue)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// 组内条件状态变化时调用：启用中全部满足则执行一次完成动作
        /// </summary>
        public void OnConditionChanged()
        {
            // A disabled group ignores changes and keeps its completed flag as it is.
            if (!enable)
            {
                return;
            }

            var allTrue = IsAllTrue();
            if (allTrue && !completed)
            {
                // completed is set even when notification is off, so a group already satisfied at
                // load does not fire on a later member change.
                completed = true;
                if (!suppressNotify)
                {
                    TryActionConnectNode(nameof(onComplete));
                }
            }
            else if (!allTrue)
            {
                // Any member turning false re-arms the group so it can fire again.
                completed = false;
            }
        }

        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
            NodeStateData.SetValue("Enable", enable);
            NodeStateData.SetValue("ShowInMissionWindow", showInMissionWindow);
            NodeStateData.SetValue("Completed", completed);
        }

        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
            // Keys missing from the state data keep the current field values.
            enable = NodeStateData.GetValue("Enable", enable);
            showInMissionWindow = NodeStateData.GetValue("ShowInMissionWindow", showInMissionWindow);
            completed = NodeStateData.GetValue("Completed", completed);
        }
    }
}
