/*
 * Runs another mission graph as a child of the current mission. The trigger input opens the child
 * with copies of the parent's properties, and the child's open, start, end and close events are
 * forwarded to the matching outputs. While the child is open, the node stays Running, ignores
 * further triggers and passes TriggerCheckPoint inputs on to the child by name. Closing the child
 * unhooks all handlers, optionally copies its properties back to the parent and returns the node
 * to WaitRun. The child's instance id is saved in the node state data so that a restored node can
 * find it and reattach.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(600)]
    public class AddSubMission : MissionActionNode
    {
        public MissionGrph mission;
        public bool AddDynamicPropertyToParent = false;
        /// <summary>
        /// 当任务图打开
        /// </summary>
        public MissionActionLink OnMissionOpen;
        /// <summary>
        /// 当任务图开始运行
        /// </summary>
        public MissionActionLink OnMissionStart;
        /// <summary>
        /// 当任务图结束运行正常结束
        /// </summary>
        public MissionActionLink OnMissionEnd;
        /// <summary>
        /// 当任务图关闭
        /// </summary>
        public MissionActionLink OnMissionClose;

        public MissionGrph missionInstance;
        public MissionActionLink[] TriggerCheckPoint;
        public string[] TriggerCheckPointName;
        /// <summary>
        /// While a child graph is running, the trigger port is ignored, so it cannot open a
        /// second child, and the checkpoint ports pass on to the running child.
        /// </summary>
        protected override void OnAction(string port, ref NodeStateType state)
        {
            if (state == NodeStateType.Running && port == "trigger")
            {
                return;
            }
            if (port == "trigger")
            {
                // The mission input port overrides the mission field. Without a graph,
                // OnMissionClose fires at once and no child opens.
                mission = GetInputValue("mission", mission);
                if (mission == null)
                {
                    Activate(nameof(OnMissionClose));
                    return;
                }
                //复制属性
                var li = new List<CharacterBehaviour.MemoryLink>();
                if (CurrentMission.porperty != null)
                {
                    foreach (var item in CurrentMission.porperty)
                    {
                        li.Add(new CharacterBehaviour.MemoryLink(item.Value.value, item.Key));
                    }
                }

                missionInstance = Module<MissionModule>.Instance.OpenGraphMission(mission.MissionId, li); //触发子任务图
                //子任务图触发里面的启动一个MissionActionNode
                //子任务图结束后需要执行触发
                onMissionOpen();
                missionInstance.OnMissionOpen += onMissionOpen;
                missionInstance.OnMissionStart += onMissionStart;
                missionInstance.OnMissionEnd += onMissionEnd;
                missionInstance.OnMissionClose += onMissionClose;

                // A child that is already Closed is finished right here through the same close
                // path.
                if (missionInstance.State == MissionState.Closed)
                {
                    onMissionClose();
                }
                // The state is set only when the child is still open, so a child that closed right
                // away leaves the node able to run again.
                else
                {
                    state = NodeStateType.Running;
                }
            }
            else
            {
                // Checkpoint ports are matched by name, and all digits in the port name form the
                // index. For example, "TriggerCheckPoint 2" invokes TriggerCheckPointName[2] on
                // the child; with no child, nothing happens.
                if (port.Contains(nameof(TriggerCheckPoint)))
                {
                    var indexStr = Regex.Replace(port, "[^0-9]+", "");
                    var index = int.Parse(indexStr);
                    missionInstance?.InvokCheckPoint(TriggerCheckPointName[index]);
                }
            }
        }

        void onMissionOpen()
        {
            TryActionConnectNode("OnMissionOpen");
        }
        void onMissionStart()
        {
            TryActionConnectNode("OnMissionStart");
        }
        void onMissionEnd()
        {
            TryActionConnectNode("OnMissionEnd");
        }
        /// <summary>
        /// When enabled, copying back overwrites parent properties that share a key with the
        /// child's, and whatever the copy put under "mission" is then replaced by the parent
        /// itself. The output fires before the handlers are removed and the child reference is
        /// cleared.
        /// </summary>
        void onMissionClose()
        {
            if (AddDynamicPropertyToParent)
            {
                var main = CurrentMission;
                foreach (var item in missionInstance.porperty)
                {
                    main.porperty.SetPorperty(item.Key, item.Value.value);
                }
                main.porperty.SetPorperty("mission", main); //是本身
            }

            TryActionConnectNode(nameof(OnMissionClose));
            missionInstance.OnMissionOpen -= onMissionOpen;
            missionInstance.OnMissionStart -= onMissionStart;
            missionInstance.OnMissionEnd -= onMissionEnd;
            missionInstance.OnMissionClose -= onMissionClose;
            missionInstance = null;
            NodeStateData.State = NodeStateType.WaitRun;//让指令可以再次执行
        }
        /// <summary>
        /// On load, a Running node looks up its child by the saved id; if no open or active mission
        /// has that id, or it is not a graph, no handlers are attached.
        /// </summary>
        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
            if (NodeStateData.State == NodeStateType.Running)
            {
                var code = 0L;
                code = NodeStateData.GetValue<long>("missionInstanceId", code);
                if (Module<MissionModule>.Instance.TryGetOpenedOrActiveMissionByInstanceId(code, out var mi))
                {
                    if (mi is MissionGrph grph)
                    {

                        missionInstance = grph;
                        missionInstance.OnMissionOpen += onMissionOpen;
                        missionInstance.OnMissionStart += onMissionStart;
                        missionInstance.OnMissionEnd += onMissionEnd;
                        missionInstance.OnMissionClose += onMissionClose;
                    }
                }
            }
        }
        /// <summary>
        /// The saved state comes from missionInstance: with a child, the id is stored and the node
        /// is Running; without one, the id is cleared and the node is WaitRun.
        /// </summary>
        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
            var code = 0L;
            if (missionInstance != null)
            {
                code = missionInstance.InstanceId;
                NodeStateData.State = NodeStateType.Running;
                NodeStateData.SetValue("missionInstanceId", code);
            }
            else
            {
                NodeStateData.State = NodeStateType.WaitRun;//让指令可以再次执行
                NodeStateData.ClearValue("missionInstanceId");
                return;
            }
        }
    }
}
