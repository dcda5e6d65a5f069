/*
 * Plays one timeline clip from the mission's event circle. First it stores the dialogue config
 * under DialogueName on the circle and binds every Cinemachine track of the clip to the cutscene
 * camera brain. When the circle reports the end of playback, the node raises
 * onEndPlayPrincipleClip if anything is subscribed, and otherwise activates Finish. Hack gives a
 * second completion path, driven by a PlayableDirector's stopped event.
 */
using Cinemachine;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Playables;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    // 用于播放选择项转场动画，比较懒写了个新的，事实上选择项也只会调用这个节点
    class SimplePlayClipNode1 : MissionActionNode
    {
        public event System.Action onEndPlayPrincipleClip;
        public string  DialogueName;
        [HideInInspector]
        public int chapterIndex;
        public DialogueConfig dialogue;
        public int timelineIndex = 0;

        public MissionActionLink Finish;

        private EventCircle.EventCircleInstanceV2 currentEventCircle;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            currentEventCircle = (EventCircle.EventCircleInstanceV2) CurrentMission.porperty.GetPorpertyValue("EventCircle");
            currentEventCircle.porperty.SetPorperty(DialogueName, dialogue);
            var director = currentEventCircle.director;
            // DirectorWrapMode.None lets the director stop at the clip's end instead of holding or
            // looping it.
            director.extrapolationMode = DirectorWrapMode.None;
           
            // timelineIndex must be a valid index into the circle's Clips list.
            var clip     = currentEventCircle.Clips[timelineIndex];
            
                foreach (var track in clip.GetOutputTracks())
                    if (track is CinemachineTrack)
                        director.SetGenericBinding(track, FrameworkNs.Module<CutsceneModule>.Instance.CutsceneCameraControl.CinemachineBrain);
            
            currentEventCircle.PlayClip(clip);
           

            // Removing the handler before adding it keeps repeated actions from subscribing it
            // more than once.
            currentEventCircle.OnEndPlay -= OnEndPlay;
            currentEventCircle.OnEndPlay += OnEndPlay;
        }
       
        private void OnEndPlay(EventCircle.EventCircleInstanceV2 eventCircleInstanceV2)
        {
            // The handler unsubscribes itself, so each subscription handles a single end of play.
            eventCircleInstanceV2.OnEndPlay -= OnEndPlay;
            // A subscriber to onEndPlayPrincipleClip takes over completion, and in that case
            // Finish is not activated.
            if (onEndPlayPrincipleClip != null)
            {
                onEndPlayPrincipleClip();
            }
            else
            {
                Activate(nameof(Finish));
            }
                
        }

        /// <summary>
        /// Meant to be attached to a director's stopped event; it detaches itself and then
        /// activates Finish.
        /// </summary>
        public void Hack(PlayableDirector playableDirector)
        {
            
            playableDirector.stopped -= Hack;
            Activate(nameof(Finish));
        }
    }
}
