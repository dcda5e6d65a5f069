/*
 * Turns a numeric input into a 0..1 fraction of VariableRange and fetches the speech panel from
 * the mission properties.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    public class LerpAtmosphereNode : MissionActionNode
    {
        public float      Variable;

        public Vector2 VariableRange    = new Vector2(50, 70);
        public Vector2 AtmosphereRange = new Vector2(.2f, .8f);

        protected override void OnAction(string portName,ref NodeStateType state)
        {
            var variable = GetInputValue(nameof(Variable), Variable);
            // With the default range 50..70, a variable of 60 gives 0.5, anything at or below 50
            // clamps to 0, and anything at or above 70 clamps to 1.
            var lerp     = Mathf.Clamp01((variable - VariableRange.x) / (VariableRange.y - VariableRange.x));

            var panel = CurrentMission.porperty.GetPorperty("SpeechPanel").value as SpeechPanel;
        }
    }
}
