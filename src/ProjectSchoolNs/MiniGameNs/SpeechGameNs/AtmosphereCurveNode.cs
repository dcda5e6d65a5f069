/*
 * Rolls a random atmosphere change from a curve sampled at the speech panel's current atmosphere.
 * The result is stored in Delta, which the node also serves as its output value, and the node
 * branches on the sign of Delta.
 */
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    public class AtmosphereCurveNode : MissionActionNode, I_AtmosphereCurveNode, I_EffectNode
    {
        public Vector2       Gamble = new Vector2(-.2f, .2f);
        public ParticleSystem.MinMaxCurve Curve;
        public MissionActionLink Good;
        public MissionActionLink Bad;

        Vector2 I_AtmosphereCurveNode.Gamble => Gamble;
        public float Delta;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // A connected input curve takes precedence over the serialized Curve.
            var curve   = GetInputValue(nameof(Curve), Curve);

            var atmo = 0f;

            // Outside play mode atmo stays 0, so the curve is still sampled and Delta updated, but
            // no link is activated.
            if (Application.isPlaying)
            {
                var panel = CurrentMission.porperty.GetPorperty("SpeechPanel").value as SpeechPanel;
                atmo      = panel.atmosphere;
            }

            var value = 0f;

            // In Curve mode the sampled value acts as a probability. A value of 0.7 picks Gamble.x
            // (default -0.2) 70% of the time and Gamble.y (0.2) otherwise.
            if (curve.mode == ParticleSystemCurveMode.Curve)
            {
                value = curve.Evaluate(atmo);
                Delta = Random.value < value ? Gamble.x : Gamble.y;
            }
            else if (curve.mode == ParticleSystemCurveMode.TwoCurves)
            {
                // In TwoCurves mode Delta takes the value from EvMinMaxCurveAndLerp with a random
                // factor. In any other mode Delta keeps its value from the previous call.
                value = curve.EvMinMaxCurveAndLerp(atmo, Random.value);
                Delta = value;
            }

            // A Delta of exactly zero goes to Bad.
            if (Application.isPlaying)
                Activate(Delta > 0 ? nameof(Good) : nameof(Bad));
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
