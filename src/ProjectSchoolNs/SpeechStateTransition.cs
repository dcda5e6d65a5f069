/*
 * Serializable speech game transition from a source state to a target state, with a change in
 * atmosphere.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public struct SpeechStateTransition
    {
        public SpeechStateID source;
        public SpeechStateID target;
        public float deltaAtmosphere;
    }
}
