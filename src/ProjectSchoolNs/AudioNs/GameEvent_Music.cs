/*
 * Serializable game events that let authored event sequences drive BGMManager: one switches
 * MusicIndex to gameplay, one to the ending track, and one adds or removes the normal-BGM lock.
 */
using FrameworkNs;

using UnityEngine;

namespace ProjectSchoolNs.AudioNs
{
    [System.Serializable]
    public class PlayGameMusic : GameEvent
    {
        public override void Invoke()
        {
            Singleton<BGMManager>.Instance.GamePlay();
        }
    }

    [System.Serializable]
    public class PlayEndingMusic : GameEvent
    {
        public override void Invoke()
        {
            Singleton<BGMManager>.Instance.EndingGame();
        }
    }

    [System.Serializable]
    public class LockBGMStateChanged : GameEvent
    {
        public bool Lock;

        public override void Invoke()
        {
            if (Lock)
            {
                // The BGMManager instance itself serves as the locker key, so lock and unlock
                // events all pair up on that one key.
                Singleton<BGMManager>.Instance.AddNormalBGMChangeLocker(Singleton<BGMManager>.Instance);
            }
            else
            {
                Singleton<BGMManager>.Instance.RemoveNormalBGMChangeLocker(Singleton<BGMManager>.Instance);
            }
        }
    }
}
