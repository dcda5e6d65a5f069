// Stand-in for FMOD for Unity (namespace FMODUnity): RuntimeManager over the state-keeping studio stand-in, listener, emitter and the inspector attributes.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : Attribute { }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { }
    }

    public class BusNotFoundException : Exception
    {
        public BusNotFoundException(string path) : base("[FMOD] Bus not found: " + path) { }
    }

    public class VCANotFoundException : Exception
    {
        public VCANotFoundException(string path) : base("[FMOD] VCA not found: " + path) { }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            var a = new ATTRIBUTES_3D();
            a.position = new VECTOR { x = pos.x, y = pos.y, z = pos.z };
            a.forward = new VECTOR { z = 1 };
            a.up = new VECTOR { y = 1 };
            return a;
        }
    }

    // No banks are loaded here: an event is known by its "event:/" (or "snapshot:/") path, a bus by "bus:/", a VCA by "vca:/".
    public static class RuntimeManager
    {
        static readonly Dictionary<string, MixerState> buses = new Dictionary<string, MixerState>();
        static readonly Dictionary<string, MixerState> vcas = new Dictionary<string, MixerState>();

        public static List<StudioListener> Listeners { get; } = new List<StudioListener>();

        /// <summary>
        /// Returns a default handle here rather than the live studio system; its parameter calls
        /// still work because they use static state.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        public static EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path) || !(path.StartsWith("event:/") || path.StartsWith("snapshot:/")))
                throw new EventNotFoundException(path);
            return new EventInstance(new EventState { path = path });
        }

        public static void PlayOneShot(string path) => PlayOneShot(path, Vector3.zero);

        // A one-shot of an unknown event is reported and skipped.
        public static void PlayOneShot(string path, Vector3 position)
        {
            EventInstance inst;
            try
            {
                inst = CreateInstance(path);
            }
            catch (EventNotFoundException e)
            {
                Debug.LogWarning(e.Message);
                return;
            }
            inst.set3DAttributes(position.To3DAttributes());
            inst.start();
            inst.release();
        }

        public static Bus GetBus(string path) => new Bus(Lookup(buses, path, "bus:/", p => new BusNotFoundException(p)));

        public static VCA GetVCA(string path) => new VCA(Lookup(vcas, path, "vca:/", p => new VCANotFoundException(p)));

        /// <summary>
        /// Any prefixed path gets a mixer here, made on first lookup and shared after that; FMOD
        /// for Unity throws for a bus or VCA that no loaded bank defines.
        /// </summary>
        static MixerState Lookup(Dictionary<string, MixerState> table, string path, string prefix, Func<string, Exception> notFound)
        {
            if (path == null || !path.StartsWith(prefix)) throw notFound(path);
            lock (table)
            {
                if (!table.TryGetValue(path, out var s)) table[path] = s = new MixerState { path = path };
                return s;
            }
        }
    }

    /// <summary>
    /// Only registers itself here; FMOD for Unity's listener also sends its position to the studio
    /// system every frame.
    /// </summary>
    public class StudioListener : MonoBehaviour
    {
        void OnEnable() => RuntimeManager.Listeners.Add(this);

        void OnDisable() => RuntimeManager.Listeners.Remove(this);
    }

    public enum EmitterGameEvent { None, ObjectEnable, ObjectDisable }

    // Plays its event when its object is enabled (as set up in the scenes) and stops it when disabled.
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event;
        public EmitterGameEvent PlayEvent = EmitterGameEvent.ObjectEnable;
        public EmitterGameEvent StopEvent = EmitterGameEvent.ObjectDisable;
        [NonSerialized] EventInstance instance;

        void OnEnable()
        {
            if (PlayEvent == EmitterGameEvent.ObjectEnable) Play();
        }

        void OnDisable()
        {
            if (StopEvent == EmitterGameEvent.ObjectDisable) Stop();
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(Event);
            // The position is set once per Play here; FMOD for Unity's emitter attaches the
            // instance to its object so the sound follows it.
            instance.set3DAttributes(transform.position.To3DAttributes());
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid()) return;
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance.clearHandle();
        }
    }
}
