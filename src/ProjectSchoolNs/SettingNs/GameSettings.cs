/*
 * Gathers the seven settings groups into one persisted object tagged with SettingAttribute and
 * registers each in a container, so one Revert, Apply or Reset call reaches every group. Init
 * registers and initializes each group once and passes on whether the setting was freshly created.
 * After each of the three operations OnGrahicSettingChanged is raised, whichever group actually
 * changed. All three operations require Init first, because the container is null until then.
 */
using System;
using FrameworkNs;
using FrameworkNs.SettingNs;
using ProjectSchoolNs.UtilitiesNs;
using Steamworks;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    [SettingAttribute("GameSettings", true)]
    [Serializable]
    public class GameSettings : ISetting
    {
        [SerializeField]
        private GenericSettings genericSettings = new GenericSettings();
        [SerializeField]
        private GraphicSettings graphicSettings = new GraphicSettings();
        [SerializeField]
        private AudioSettings audioSettings = new AudioSettings();
        [SerializeField]
        private LanguageSettings languageSettings = new LanguageSettings();
        [SerializeField]
        private OtherSettings otherSettings = new OtherSettings();
        [SerializeField]
        private InputSettings inputSettings = new InputSettings();
        [SerializeField]
        private LiveSettings liveSettings = new LiveSettings();

        public GenericSettings GenericSettings => genericSettings;
        public AudioSettings AudioSettings => audioSettings;
        public GraphicSettings GraphicSettings => graphicSettings;
        public LanguageSettings LanguageSettings => languageSettings;
        public OtherSettings OtherSettings => otherSettings;
        public InputSettings InputSettings => inputSettings;
        public LiveSettings LiveSettings => liveSettings;

        private SettingPropertyContainer spc;

        /// <summary>
        /// Public delegate field raised after every Revert, Apply and Reset; invocation uses ?. so
        /// having no listeners is fine.
        /// </summary>
        public Action OnGrahicSettingChanged;

        public void Init(bool isNewSetting)
        {
            if (spc != null)
            {
                return;
            }

            spc = new SettingPropertyContainer();

            // The value returned by AddProperty is the group that was passed in, and its Init is
            // called on it right away.
            spc.AddProperty(genericSettings).Init(isNewSetting);
            spc.AddProperty(audioSettings).Init(isNewSetting);
            spc.AddProperty(graphicSettings).Init(isNewSetting);
            spc.AddProperty(languageSettings).Init(isNewSetting);
            spc.AddProperty(otherSettings).Init(isNewSetting);
            spc.AddProperty(inputSettings).Init(isNewSetting);
            spc.AddProperty(liveSettings).Init(isNewSetting);
        }

        public void Revert()
        {
            spc.Revert();
            OnGrahicSettingChanged?.Invoke();
        }

        public void Apply()
        {
            spc.Apply();
            OnGrahicSettingChanged?.Invoke();
        }

        public void Reset()
        {
            spc.Reset();
            OnGrahicSettingChanged?.Invoke();
        }
    }
}
