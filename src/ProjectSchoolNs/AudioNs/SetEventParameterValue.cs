/*
 * Game event that, when invoked, writes a configured value to a named FMOD global parameter
 * directly on the studio system, bypassing BGMManager's locks.
 */
using FMODUnity;

using UnityEngine;

namespace ProjectSchoolNs.AudioNs
{
    [System.Serializable]
    public class SetEventParameterValue : GameEvent
    {
        [ParamRef]
        [SerializeField]
        private string parameterName;
        [SerializeField]
        private float value;

        public override void Invoke()
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(parameterName, value);
        }
    }
}
