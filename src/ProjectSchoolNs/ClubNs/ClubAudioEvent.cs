/*
 * Serializable FMOD event path plus one parameter name and value, picked through FMOD inspector
 * attributes.
 */
using System;
using FMODUnity;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public struct ClubAudioEvent
    {
        [EventRef]
        public string EventPath;
        [ParamRef]
        public string ParameterName;
        public float ParameterValue;
    }
}
