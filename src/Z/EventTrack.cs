/*
 * Defines a named timeline marker and the marker track that carries it. The track binds a
 * CutsceneController, and its OnNotify receives each marker and forwards the marker's eventName.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Z
{
    public class EventAsset : Marker, INotification, INotificationOptionProvider
    {
        [SerializeField]
        private bool m_Retroactive;
        [SerializeField]
        private bool m_EmitOnce;
        public string eventName;

        public bool retroactive
        {
            get
            {
                return m_Retroactive;
            }
            set
            {
                this.m_Retroactive = value;
            }
        }

        public bool emitOnce
        {
            get
            {
                return this.m_EmitOnce;
            }
            set
            {
                this.m_EmitOnce = value;
            }
        }

        PropertyName INotification.id
        {
            get
            {
                // Notifications are identified by their eventName.
                return new PropertyName(eventName);
            }
        }

        NotificationFlags INotificationOptionProvider.flags
        {
            get
            {
                // Retroactive lets the marker fire when playback starts past it, and emitOnce
                // makes it fire a single time. TriggerInEditMode is always added, so markers also
                // fire in the editor.
                return (this.retroactive ? NotificationFlags.Retroactive : NotificationFlags.None) | (this.emitOnce ? NotificationFlags.TriggerOnce : NotificationFlags.None) | NotificationFlags.TriggerInEditMode;
            }
        }
    }

    [Serializable]
    [TrackColor(0.8f, 0.2f, 1f)]
    [TrackClipType(typeof(EventAsset))]
    [TrackBindingType(typeof(CutsceneController))]
    public class EventTrackAsset : MarkerTrack
    {
    }
}
