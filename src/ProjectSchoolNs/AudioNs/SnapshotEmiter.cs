/*
 * Wraps one FMOD event behind a boolean Play property. Setting it true starts the instance, and
 * setting it false stops it with fade-out. The instance is created on the first change of value.
 * Release stops the instance, frees it and clears the handle.
 */
namespace ProjectSchoolNs.AudioNs
{
    public class SnapshotEmiter
    {
        private bool play;
        private string path;
        private FMOD.Studio.EventInstance eventInstance;

        public SnapshotEmiter(string path)
        {
            this.path = path;
        }

        public bool Play
        {
            get
            {
                return play;
            }
            set
            {
                // Setting the same value again is ignored, so start is not reissued while the
                // event is already playing.
                if (play == value)
                {
                    return;
                }
                play = value;
                if (!eventInstance.hasHandle())
                {
                    eventInstance = FMODUnity.RuntimeManager.CreateInstance(path);
                }

                if (play)
                {
                    eventInstance.start();
                }
                else
                {
                    eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
            }
        }

        /// <summary>
        /// After Release, the next change of Play creates a new instance. However, play keeps its
        /// old value, so setting that same value again is still ignored.
        /// </summary>
        public void Release()
        {
            if (!eventInstance.hasHandle())
            {
                return;
            }
            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            eventInstance.release();
            eventInstance = default;
        }
    }
}
