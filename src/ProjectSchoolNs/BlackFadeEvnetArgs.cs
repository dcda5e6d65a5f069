/*
 * Event payload for a black screen fade, carrying its direction, a completion flag and the current
 * fade value.
 */
namespace ProjectSchoolNs
{
    public struct BlackFadeEventArgs
    {
        public FadeState FadeState;
        public bool IsCompleted;
        public float FadeValue;
    }
    
    public enum FadeState
    {
        None,
        FadeIn,
        FadeOut
    }
}
