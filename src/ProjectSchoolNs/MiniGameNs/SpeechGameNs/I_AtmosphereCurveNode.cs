/*
 * Effect node contract that adds a Vector2 named Gamble.
 */
using Zennerix.MissionSystem;
using UnityEngine;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    interface I_AtmosphereCurveNode : I_EffectNode
    {
        Vector2 Gamble { get; }
    }
}
