/*
 * Evaluates a MinMaxCurve at x, taking x from its port when one is connected. A single curve
 * returns its value at x. With two curves, the pair returned for x is blended by lerpFactor, or
 * lerpFactor is mapped back into 0–1 when inverseLerp is set. Other curve modes return null.
 */
using UnityEngine;
using ProjectSchoolNs.CharacterNs;
using XNode;

namespace MathfGraph
{
    class CurveEvaluationNode : MissionMathNodeBase
    {
        [Input(connectionType = ConnectionType.Override)]
        public ParticleSystem.MinMaxCurve Curve;
        [Input]
        public float x;
        [Input]
        public float lerpFactor;
        public bool inverseLerp;
        [Output]
        public float output;

        private bool shouldLerp => GetInputValue(nameof(Curve), Curve).mode == ParticleSystemCurveMode.TwoCurves;
        
        protected override object OnGetValue(NodePort port)
        {
            var inputX = GetInputValue(nameof(x), x);
            switch (Curve.mode)
            {
                case ParticleSystemCurveMode.Curve:
                    return Curve.Evaluate(inputX);
                case ParticleSystemCurveMode.TwoCurves:
                    var minMax = Curve.EvMinMaxCurve(inputX);
                    // Example with a pair of 2 and 6: Lerp with factor 0.5 gives 4, while
                    // InverseLerp of 5 gives 0.75.
                    if (inverseLerp)
                    {
                        return Mathf.InverseLerp(minMax.x, minMax.y, GetInputValue(nameof(lerpFactor), lerpFactor));
                    }

                    return Mathf.Lerp(minMax.x, minMax.y, GetInputValue(nameof(lerpFactor), lerpFactor));
                default:
                    return null;
            }
        }
    }
}
