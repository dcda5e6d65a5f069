/*
 * Playable audio with a name, a flag for whether it can play, play and stop calls, and a mod
 * location.
 */
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.AudioNs
{
    public interface IAudio
    {
        string Name { get; }
        
        bool CanPlay { get; }
        
        void Play();
        
        void Stop();

        ModLocation Location { get; }
    }
}
