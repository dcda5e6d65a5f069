/*
 * Runs a one-shot delay for a mission, follows OnInvoke when it elapses, and shows the remaining
 * time in the mission's UI element. OnAction schedules a task through TaskModule and keeps its id
 * and a progress handle. DelayInvoke clears the id and completes the node. While waiting, the node
 * registers as the mission's active time limit and refreshes the UI on the time module's
 * five-minute event. Saved state stores the progress of a running delay, and loading restarts the
 * task at that progress.
 */
using FrameworkNs;
using ProjectSchoolNs.DelayTaskNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class TimeLimitNode : MissionActionNode
    {
        public float delay;
        public bool useUnscaleTime = false;
        public bool InvokeOnMissionClose;
        public MissionActionLink OnInvoke;
        public string debugName;
        TaskId taskId;
        ITaskHandle handle;
        /// <summary>
        /// Remaining seconds are (1 - progress) * delay, formatted by TextTable; for example, a
        /// delay of 600 at progress 0.25 gives 450.
        /// </summary>
        public string GetTimeRemaing()
        {
            return TextTable.GetTimeByRealSecond((1 - GetNormalizeProgress()) * delay);
        }
        protected override void OnAction(string port, ref NodeStateType state)
        {
            // A valid id means a delay is pending, so repeat triggers are logged and ignored
            // rather than starting a second task.
            if (taskId.Valid)
            {
                Debug.LogError($"{CurrentMission}延迟触发节点，在延迟期间被反复触发" );
                return;
            }
            if (string.IsNullOrEmpty(debugName))
            {
                Log.Logger.Log($"延迟触发:{CurrentMission}/{nodeId}");
            }
            else
            {
                Log.Logger.Log($"延迟触发:{CurrentMission}/{debugName}");
            }

            // With no TaskRunner, the node keeps its current state and nothing is scheduled.
            if (SingletonMonoBehaviour<TaskRunner>.Instance == null)
            {
                return;
            }

            state = NodeStateType.Running;
            taskId = Module<TaskModule>.Instance.AddDelayCall(delay, useUnscaleTime, DelayInvoke);
            handle=taskId.CreateHandle();
            CurrentMission.currentActiveTimeLimitNode = this;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshTimeRemaing);
            RefreshTimeRemaing();
        }

        private void RefreshTimeRemaing()
        {
            if (CurrentMission == null || CurrentMission.UIelement==null)
            {
                return;
            }
            CurrentMission.UIelement.UpdateTimeRemaing(GetNormalizeProgress());
        }

        public float GetNormalizeProgress()
        {
            // Before any task exists, the progress is 0, so the remaining time shows the full
            // delay.
            return handle?.Progress??0;
        }
        void DelayInvoke()
        {
            if (!taskId.Valid)
            {
                return;
            }
            // Clearing the id lets the node be triggered again and makes any later call of this
            // method return at the check above.
            taskId = default;
            NodeStateData.State = NodeStateType.Completed;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshTimeRemaing);
            // When the mission is closed, OnInvoke is followed only if InvokeOnMissionClose is
            // set.
            if (!this.CurrentMission.IsClose||InvokeOnMissionClose)
             TryActionConnectNode("OnInvoke");
        }

        protected override void OnReleaseNode()
        {
            base.OnReleaseNode();
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshTimeRemaing);
        }

        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
            if (NodeStateData.State == NodeStateType.Running&&handle!=null)
            {
                NodeStateData.SetValue("time_progress", handle.Progress);
            }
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
                var progress = NodeStateData.GetValue("time_progress", 0f);
                // The task is scheduled with the full delay and then set to the saved progress, so
                // a delay saved at 0.4 resumes with 60% left. Nothing is restored if a task is
                // already live or if the saved state is not Running.
                taskId = Module<TaskModule>.Instance.AddDelayCall(delay, useUnscaleTime, DelayInvoke);
                handle = taskId.CreateHandle();
                handle.Progress = progress;
                CurrentMission.currentActiveTimeLimitNode = this;
                Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshTimeRemaing);
                RefreshTimeRemaing();
            }
        }
    }
}
