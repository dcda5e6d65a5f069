/*
 * Gives each MusicType its length in ticks, the point where playback wraps, and clamps BPM to the
 * range 50 to 200.
 */
using UnityEngine;

namespace ProjectSchoolNs.MusicEditorNs
{
    public static class MusicUtil
    {
        public static int MaxTick(this MusicType musicType)
        {
            switch (musicType)
            {
                case MusicType.Song:
                    return 16 * 4;
                case MusicType.Ringtones:
                    return 16;
                default:
                    // Any other type is one tick long.
                    return 1;
            }
        }

        public static int ClampBPM(int bpm)
        {
            return Mathf.Clamp(bpm, 50, 200);
        }
    }
}
