/*
 * Plays one of the event circle's timeline clips as a mission step and reports how it ended.
 * OnAction sets the circle director's wrap mode, binds Cinemachine tracks to the cutscene camera
 * brain, starts the clip and subscribes OnEndPlay to the circle. OnEndPlay follows OnInterrupt
 * when the director was interrupted. Otherwise it either counts a loop pass and replays the clip,
 * or follows OnPlayFinish.
 */
using Cinemachine;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using XNode;

namespace EventCircle
{
    [NodeWidth(300)]
    public class EventCirclePlayClipNode : MissionActionNode
    {
        public int index;
        public DirectorWrapMode wrapMode = DirectorWrapMode.None;

        [Tooltip("正常播放完成(包含循环达到最大次数)")]
        public MissionActionLink OnPlayFinish;
        [Tooltip("被中断. 不包含任务暂停/结束等情况. 主要用于播放新的timeline")]
        public MissionActionLink OnInterrupt;
        [Tooltip("每循环一次")]
        public MissionActionLink OnLoop;

        [Tooltip("0表示无限次")]
        public int loopTime;

        int loopCounter;

        EventCircleInstanceV2 currentEventCircle;

        /// <summary>
        /// True when the node must see each pass end, which means looping with either OnLoop
        /// connected or a finite loopTime.
        /// </summary>
        bool loopFinishEvent => isLoop && (GetOutputPort(nameof(OnLoop)).IsConnected || loopTime > 0);
        bool isNormal => wrapMode == DirectorWrapMode.None;
        bool isLoop => wrapMode == DirectorWrapMode.Loop;
        bool hasEnd => isNormal || (isLoop && loopTime > 0);

        protected override void OnAction(string port, ref NodeStateType state)
        {
            // The pass counter restarts on every new play.
            loopCounter = 0;
            currentEventCircle = (EventCircleInstanceV2)CurrentMission.porperty.GetPorpertyValue("EventCircle");
            if (currentEventCircle.state == EventCircleState.ended)
            {
                return;
            }

            var directorForRunning = currentEventCircle.director;


            // Counted loops run with no wrap so that each pass ends and raises OnEndPlay;
            // otherwise the director wraps as configured.
            if (loopFinishEvent)
            {
                directorForRunning.extrapolationMode = DirectorWrapMode.None;
            }
            else
            {
                directorForRunning.extrapolationMode = wrapMode;
            }


            var asset = currentEventCircle.Clips[index];
            var tracks = asset.GetOutputTracks();
            foreach (var trackAsset in tracks)
            {
                // Cinemachine tracks are bound to the cutscene camera's brain so that the clip
                // drives that camera.
                if (trackAsset is CinemachineTrack)
                {
                    directorForRunning.SetGenericBinding(trackAsset, Module<CutsceneModule>.Instance.CutsceneCameraControl.CinemachineBrain);
                }
            }
            currentEventCircle.PlayClip(asset);
            //让一个asset在一段时间后播放完成
            //经由EventCircleInstance再转回来绑定回调
            currentEventCircle.OnEndPlay -= OnEndPlay;
            // Removing the handler first keeps a repeated OnAction from subscribing twice.
            currentEventCircle.OnEndPlay += OnEndPlay;
        }
        private void OnEndPlay(EventCircleInstanceV2 e)
        {
            // Each subscription serves a single end event; the loop branch re-subscribes after
            // replaying.
            e.OnEndPlay -= OnEndPlay;
            if (currentEventCircle.state == EventCircleState.ended)
            {
                return;
            }
            if (currentEventCircle.isInterruptingDirector)
            {
                //中断不继续执行下一个节点了
                TryActionConnectNode(nameof(OnInterrupt));
                return;
            }

            //目前限定的cutscence机制导致loopFinish质量不高
            if (loopFinishEvent)
            {
                // Restarts the clip for the next pass. With loopTime 3, OnPlayFinish fires after
                // the third pass and no further pass starts. With loopTime 0, OnPlayFinish never
                // fires.
                TryActionConnectNode(nameof(OnLoop));
                loopCounter++;
                if (loopTime > 0)
                {
                    if (loopCounter >= loopTime)
                    {
                        TryActionConnectNode(nameof(OnPlayFinish));
                        return;
                    }
                }
                // Replays on the same director and subscribes again to wait for the next pass.
                currentEventCircle.director.Play();
                currentEventCircle.OnEndPlay += OnEndPlay;
            }
            else if (wrapMode == DirectorWrapMode.None)
            {
                // Only a plain non-wrapping play finishes here; Hold, or a Loop left to the
                // director, follows no link.
                TryActionConnectNode(nameof(OnPlayFinish));
            }
        }
    }
}
