/*
 * Schedules OnInvoke after delay seconds through the task module and keeps the node Running until
 * then. A valid taskId marks a pending call, so a second trigger during the wait logs an error and
 * is ignored. The callback clears taskId and marks the node Completed. It continues OnInvoke only
 * while the mission is open, or when InvokeOnMissionClose is set.
 */
using FrameworkNs;
using ProjectSchoolNs.DelayTaskNs;
using ProjectSchoolNs.LogNs;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Zennerix.MissionSystem
{
	public class DelayInvokNode : MissionActionNode
	{
		public float delay;
		public bool useUnscaleTime;
		public bool InvokeOnMissionClose;
		public MissionActionLink OnInvoke;
		public string debugName;

		private TaskId taskId;

		protected override void OnAction(string port, ref NodeStateType state)
		{
			if (taskId.Valid)
			{
				Debug.LogError($"{CurrentMission}延迟触发节点，在延迟期间被反复触发");
				return;
			}

			if (string.IsNullOrEmpty(debugName))
				Log.Logger.Log($"延迟触发:{CurrentMission}/{nodeId}");
			else
				Log.Logger.Log($"延迟触发:{CurrentMission}/{debugName}");
			
			// Without a TaskRunner, nothing is scheduled and the state is left as it was.
			if (SingletonMonoBehaviour<TaskRunner>.Instance == null)
			{
				return;
			}

			state = NodeStateType.Running;
			taskId = Module<TaskModule>.Instance.AddDelayCall(delay, useUnscaleTime, DelayInvoke);
		}

		private void DelayInvoke()
		{
			if (!taskId.Valid)
				return;
			taskId = default;
			NodeStateData.State = NodeStateType.Completed;
			if (!CurrentMission.IsClose || InvokeOnMissionClose)
				TryActionConnectNode("OnInvoke");
		}

		protected override void OnReadFromStateData()
		{
			base.OnReadFromStateData();
			if (taskId.Valid)
			{
				return;
			}

			if (NodeStateData.State == NodeStateType.Running)
			{
				// After a load, a node saved as Running schedules the full delay again, not the
				// time that was left.
				taskId = Module<TaskModule>.Instance.AddDelayCall(delay, useUnscaleTime, DelayInvoke);
			}
		}
	}
}
