/*
 * Holds audio settings loaded as a config asset. It stores FMOD event paths for reward sounds, the
 * bus and VCA paths that AudioManager resolves, and a table that maps camera zoom levels to
 * attenuation ranges. GetAttenuation returns the entry whose zoom matches exactly and otherwise
 * falls back to the first entry. GetMaxAttenuation returns the last entry, so it gives the largest
 * range only if the table is listed in ascending order.
 */
using System;

using FrameworkNs.ConfigNs;

using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.AudioNs
{
    [CreateAssetMenu(menuName = "DataTable/Audio/AudioConfig")]
    public class AudioConfig : ScriptableObject, IConfig
    {
        [SerializeField]
        private float lerpAttenuationT;

        public float LerpAttenuationT => lerpAttenuationT;

        [Serializable]
        public struct AttenuationConfig
        {
            public int CameraZoom;
            public Vector2 Attenuation;
        }

        [SerializeField]
        private AttenuationConfig[] attenuationConfigs = Array.Empty<AttenuationConfig>();

        [FormerlySerializedAs("knowledgeGetAudioEffect")]
        [FMODUnity.EventRef]
        public string KnowledgeGetAudioEffect;
        [FMODUnity.EventRef]
        public string SecondPropertyGetAudioEffect;
        [FormerlySerializedAs("moneyGetAudioEffect")]
        [FMODUnity.EventRef]
        public string MoneyGetAudioEffect;
        public string MasterBusPath;
        public string All_VCAPath;
        public string Music_VCAPath;
        public string SFX_VCAPath;
        public string Ambience_VCAPath;
        /// <summary>
        /// Searches linearly for an exact zoom match. For example, with entries for zoom 1 and 3, a
        /// cameraZoom of 2 returns the zoom 1 entry, because element 0 is the fallback.
        /// </summary>
        public Vector2 GetAttenuation(int cameraZoom)
        {
            if (attenuationConfigs.Length == 0)
            {
                return Vector2.zero;
            }
            for (int i = 0; i < attenuationConfigs.Length; i++)
            {
                if (attenuationConfigs[i].CameraZoom == cameraZoom)
                {
                    return attenuationConfigs[i].Attenuation;
                }
            }
            return attenuationConfigs[0].Attenuation;
        }
        
        public Vector2 GetMaxAttenuation()
        {
            if (attenuationConfigs.Length == 0)
            {
                return Vector2.zero;
            }
            // ^1 indexes the last element of the array.
            return attenuationConfigs[^1].Attenuation;
        }
    }
}
