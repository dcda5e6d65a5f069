/*
 * Records chapterIndex under the chapterName mission property and plays one clip of the mission's
 * event circle, with its Cinemachine tracks bound to the cutscene camera brain. It then waits for
 * the circle's end-of-play event. At that point it samples the curve at the speech panel's
 * atmosphere to roll Delta, which it serves as its output value, and activates Finish whatever
 * Delta's sign is.
 */
using Cinemachine;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using UnityEngine.Playables;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    // 用于播放母体的转场，目前只会在开场出现
    class SimplePlayClipNode2 : MissionActionNode, I_AtmosphereCurveNode, I_EffectNode
    {
        public string  chapterName;
        public int chapterIndex;
        public int timelineIndex = 0;
        public ParticleSystem.MinMaxCurve Curve;
        public MissionActionLink Finish;
        public Vector2 Gamble = new Vector2(-.2f, .2f);
        public float Delta;

        private EventCircle.EventCircleInstanceV2 currentEventCircle;

        Vector2 I_AtmosphereCurveNode.Gamble => Gamble;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CurrentMission.porperty.SetPorperty(chapterName, chapterIndex);

            currentEventCircle = (EventCircle.EventCircleInstanceV2) CurrentMission.porperty.GetPorpertyValue("EventCircle");

            var director = currentEventCircle.director;
            director.extrapolationMode = DirectorWrapMode.None;
            var clip     = currentEventCircle.Clips[timelineIndex];

                foreach (var track in clip.GetOutputTracks())
                    if (track is CinemachineTrack)
                        director.SetGenericBinding(track, FrameworkNs.Module<CutsceneModule>.Instance.CutsceneCameraControl.CinemachineBrain);

            currentEventCircle.PlayClip(clip);

            // The handler removes itself when it runs, so each subscription covers one end of
            // play.
            currentEventCircle.OnEndPlay += OnEndPlay;
        }

        private void OnEndPlay(EventCircle.EventCircleInstanceV2 eventCircleInstanceV2)
        {
            eventCircleInstanceV2.OnEndPlay -= OnEndPlay;
            // The curve is read only after playback ends, so the atmosphere at that moment drives
            // the roll.
            var curve   = GetInputValue(nameof(Curve), Curve);

            var panel =  CurrentMission.porperty.GetPorperty("SpeechPanel").value as SpeechPanel;
            var atmo = panel.atmosphere;

            var value = 0f;

            // The rule matches the curve node. In Curve mode a sampled 0.3 gives Gamble.x 30% of
            // the time and Gamble.y otherwise. TwoCurves puts the random blend straight into
            // Delta, and any other mode keeps the previous Delta.
            if (curve.mode == ParticleSystemCurveMode.Curve)
            {
                value = curve.Evaluate (atmo);
                Delta = Random.value < value ? Gamble.x : Gamble.y;
            }
            else if (curve.mode == ParticleSystemCurveMode.TwoCurves)
            {
                value = curve.EvMinMaxCurveAndLerp(atmo, Random.value);
                Delta = value;
            }

            // Finish fires regardless of Delta; downstream nodes read the roll through this node's
            // output value.
            Activate(nameof(Finish));
        }

        protected override object OnGetValue(NodePort port)
        {
            return Delta;
        }

        string I_EffectNode.GetText()
        {
            return Curve.mode.ToString();
        }
    }
}
