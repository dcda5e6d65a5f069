// Stand-in for FMOD Studio's API (namespace FMOD.Studio): event instances, buses, VCAs and the studio system keep their state; nothing is played.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    /// <summary>
    /// Only two states exist in this stub; FMOD also reports STARTING, SUSTAINING and STOPPING.
    /// </summary>
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    // The state behind one event instance handle.
    internal class EventState
    {
        public string path;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool paused, released, valid = true;
        public float volume = 1f;
        public ATTRIBUTES_3D attributes;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        // Live instances, so a bus can stop them all.
        internal static readonly List<EventState> live = new List<EventState>();

        // No sound is rendered, so a released instance has nothing left to play out and ends at once.
        public void EndIfDone()
        {
            if (released)
            {
                state = PLAYBACK_STATE.STOPPED;
                valid = false;
                lock (live) live.Remove(this);
            }
        }
    }

    public struct EventInstance
    {
        internal EventState s;

        internal EventInstance(EventState state) { s = state; }

        public bool hasHandle() => s != null;
        public bool isValid() => s != null && s.valid;
        public void clearHandle() { s = null; }

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.state = PLAYBACK_STATE.PLAYING;
            lock (EventState.live) if (!EventState.live.Contains(s)) EventState.live.Add(s);
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored here and the instance is STOPPED at once, while FMOD with
        /// ALLOWFADEOUT lets it fade out through STOPPING first.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.state = PLAYBACK_STATE.STOPPED;
            lock (EventState.live) EventState.live.Remove(s);
            s.EndIfDone();
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.released = true;
            s.EndIfDone();
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = PLAYBACK_STATE.STOPPED;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            state = s.state;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.paused = paused;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            s.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            s.parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// Only a parameter set earlier on this instance is found here; FMOD also knows an event's
        /// parameters and their defaults from its banks.
        /// </summary>
        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            return s.parameters.TryGetValue(name ?? "", out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

    }

    // A mixer handle (bus or VCA) keeping its volume.
    internal class MixerState
    {
        public string path;
        public float volume = 1f;
    }

    public struct Bus
    {
        internal MixerState s;

        internal Bus(MixerState state) { s = state; }

        public RESULT setVolume(float volume)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        // No bank routing is known here, so every live event counts as under this bus.
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            EventState[] all;
            lock (EventState.live) all = EventState.live.ToArray();
            foreach (var e in all) new EventInstance(e).stop(mode);
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        internal MixerState s;

        internal VCA(MixerState state) { s = state; }

        public RESULT setVolume(float volume)
        {
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }
    }

    // The studio system: global parameters; update has nothing to mix.
    public struct System
    {
        internal static readonly Dictionary<string, float> globals = new Dictionary<string, float>();

        public RESULT update() => RESULT.OK;

        /// <summary>
        /// This stub accepts and stores any name, while FMOD rejects a name that is not a global
        /// parameter in its loaded banks.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            lock (globals) globals[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            lock (globals) return globals.TryGetValue(name ?? "", out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}
