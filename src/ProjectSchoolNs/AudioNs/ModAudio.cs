/*
 * Two IAudio implementations for the mod framework's audio interface. MuteAudio is a named
 * placeholder that reports it cannot play and does nothing on Play or Stop. EventAudio plays an
 * FMOD event path through AudioManager and keeps at most one instance handle.
 */
using FrameworkNs;

using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.AudioNs
{
    class MuteAudio : IAudio
    {
        public MuteAudio(string name)
        {
            this.Name = name;
        }
        public string Name { get; private set; }
        public bool CanPlay => false;
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public ModLocation Location => ModLocation.LocalLocation;
    }

    class EventAudio : IAudio
    {
        string eventPath;
        FMOD.Studio.EventInstance eventInstance;

        public EventAudio(string eventPath, string name)
        {
            this.eventPath = eventPath;
            Name = name;
        }
        public string Name { get; private set; }
        public bool CanPlay => !string.IsNullOrEmpty(eventPath);

        public void Play()
        {
            // A second Play cuts the running instance immediately, without fade, before starting a
            // new one.
            if (eventInstance.hasHandle())
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
            eventInstance = default;
            // An empty path makes AudioManager return default, leaving no handle.
            eventInstance = Singleton<AudioManager>.Instance.Play(eventPath);
        }

        public void Stop()
        {
            // Fades out and clears the handle, so a repeated Stop does nothing.
            if (eventInstance.hasHandle())
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                eventInstance = default;
            }
        }

        public ModLocation Location => ModLocation.LocalLocation;
    }
}
