/*
 * Plays the current tone's FMOD event for as long as the widget is held. The assigned UIEventAgent
 * forwards the pointer events. Pointer down creates and starts an instance, and pointer up stops
 * it with fade-out and releases it.
 */
using ProjectSchoolNs.MusicEditorNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using FMOD.Studio;
using FMODUnity;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.UINs.MusicEditorNs
{
    public class ToneUI : UIInfoWidget<Note>
    {
        public TextMeshProUGUI toneName;
        public Image toneColor;
        public UIEventAgent agent;
        public Tone curTone;

        void Reset()
        {
            // Reset runs in the editor when the component is added or reset, filling both
            // references from this object and its children.
            toneName = gameObject.GetComponentInChildren<TextMeshProUGUI>();
            toneColor = gameObject.GetComponent<Image>();
        }

        void Start()
        {
            // Removing before adding keeps at most one subscription of each handler on the agent.
            agent.onPointerDown -= OnPointerDown;
            agent.onPointerUp -= OnPointerUp;
            agent.onPointerDown += OnPointerDown;
            agent.onPointerUp += OnPointerUp;
        }

        /// <summary>
        /// Holds only the latest instance; a second press before release overwrites it, and only
        /// that latest one is stopped.
        /// </summary>
        EventInstance instance;
        private void OnPointerUp(PointerEventData obj)
        {
            instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            instance.release();
        }

        private void OnPointerDown(PointerEventData obj)
        {
            // With no tone nothing starts, but pointer up still stops and releases whatever
            // instance is held.
            if(curTone==null)return;
            instance = RuntimeManager.CreateInstance(curTone.FmodEvent);
            instance.setParameterByName("MM_LenghtB", 1);
            instance.start();
        }
    }
}
