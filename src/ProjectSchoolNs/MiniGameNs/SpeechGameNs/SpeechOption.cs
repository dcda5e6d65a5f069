/*
 * Serializable data for one speech choice, whose text and description can be replaced at runtime.
 * A non-empty override wins, and a null or empty one falls back to the localized text.
 */
using FrameworkNs;
using ProjectSchoolNs.DialogueNs;
using UnityEngine;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    [System.Serializable]
    [I18nText(true)]
    public class SpeechOption
    {
        public Sprite icon;
        public I18nText textI18n;
        public I18nText descriptionI18n;
        public DialogueConfig principleDialogue;
        public SpeechStateTransition[] stateTransitions;

        /// <summary>
        /// These are auto-properties, so Unity does not serialize them and they only hold runtime
        /// values.
        /// </summary>
        public string OverrideText { get; set; }

        public string OverrideDescription { get; set; }

        [PostI18nText]
        public string GetText()
        {
            if (!string.IsNullOrEmpty(OverrideText))
                return OverrideText;

            return textI18n.GetText();
        }

        [PostI18nText]
        public string GetDescription()
        {
            if (!string.IsNullOrEmpty(OverrideDescription))
                return OverrideDescription;

            return descriptionI18n.GetText();
        }
    }
}
