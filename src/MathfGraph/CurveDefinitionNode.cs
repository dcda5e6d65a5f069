/*
 * Returns its serialized MinMaxCurve field unchanged, whichever port is requested.
 */
using UnityEngine;
using XNode;

namespace MathfGraph
{
    class CurveDefinitionNode : MissionMathNodeBase
    {
        [Input(connectionType = ConnectionType.Override)]
        public ParticleSystem.MinMaxCurve Curve;

        protected override object OnGetValue(NodePort port)
        {
            return Curve;
        }
    }
}
