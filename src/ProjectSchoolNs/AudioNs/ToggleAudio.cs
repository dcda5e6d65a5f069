/*
 * Unity component for UI toggles that plays a check sound through AudioManager; the event path can
 * be changed in the inspector.
 */
using FMODUnity;

using FrameworkNs;

using UnityEngine;

namespace ProjectSchoolNs.AudioNs
{
    public class ToggleAudio : MonoBehaviour
    {
        [EventRef]
        [SerializeField]
        string playAudio = "event:/UI/Main/CheckMark";
        public void ToggleIsOn()
        {
            Singleton<AudioManager>.Instance.PlayOneShot(playAudio);
        }

        /// <summary>
        /// Plays the sound only when the toggle turns on; turning it off is silent.
        /// </summary>
        public void ToggleIsOn(bool isOn)
        {
            if (isOn)
            {
                Singleton<AudioManager>.Instance.PlayOneShot(playAudio);
            }
        }
    }
}
