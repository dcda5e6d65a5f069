/*
 * Keeps four volume levels as serialized floats and wraps each in a SettingProperty registered
 * with one container, so Revert, Apply and Reset act on all four together. Each property gets a
 * default of 1, the field's current value, and a setter that writes back into the field, so the
 * serialized state follows the property. Init builds the properties once, and the three operations
 * need Init first because the container is null before it.
 */
using UnityEngine;
using UnityEngine.Audio;

using FrameworkNs;
using FrameworkNs.SettingNs;
using System;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public class AudioSettings : IGameSettings
    {
        /// <summary>
        /// These initializers give a freshly created instance full volume; the property defaults
        /// passed in Init are separate values that happen to match.
        /// </summary>
        [SerializeField]
        private float mainVolume = 1;
        [SerializeField]
        private float musicVolume = 1;
        [SerializeField]
        private float soundEffectVolume = 1;
        [SerializeField]
        private float envirounmentVolume = 1;

        /// <summary>
        /// Stays null until Init runs, which also marks the object as uninitialized.
        /// </summary>
        private SettingPropertyContainer spc;

        public SettingProperty<float> MainVolume { get; private set; }
        public SettingProperty<float> MusicVolume { get; private set; }
        public SettingProperty<float> SoundEffectVolume { get; private set; }
        public SettingProperty<float> EnvirounmentVolume { get; private set; }

        /// <summary>
        /// isNewSetting is not used here; a second call returns early, so the properties are bound
        /// only once.
        /// </summary>
        public void Init(bool isNewSetting)
        {
            if (spc != null)
            {
                return;
            }

            spc = new SettingPropertyContainer();

            // Assigning inside the AddProperty argument both publishes the property and registers
            // it in the container.
            spc.AddProperty(MainVolume = new SettingProperty<float>(1,
                                                                    mainVolume,
                                                                    cur => { mainVolume = cur; }));
            spc.AddProperty(MusicVolume = new SettingProperty<float>(1,
                                                                     musicVolume,
                                                                     cur => { musicVolume = cur; }));
            spc.AddProperty(SoundEffectVolume = new SettingProperty<float>(1,
                                                                           soundEffectVolume,
                                                                           cur => { soundEffectVolume = cur; }));
            spc.AddProperty(EnvirounmentVolume = new SettingProperty<float>(1,
                                                                                 envirounmentVolume,
                                                                                cur => { envirounmentVolume = cur; }));
        }

        public void Revert()
        {
            spc.Revert();
        }

        public void Apply()
        {
            spc.Apply();
        }

        public void Reset()
        {
            spc.Reset();
        }
    }
}
