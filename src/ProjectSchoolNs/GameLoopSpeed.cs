/*
 * Game loop speed choices: fast is 0, Normal is 1 and slow is 2.
 */
using ProjectSchoolNs;


namespace ProjectSchoolNs
{
    public enum GameLoopSpeed
    {
        fast,
        Normal,
        slow
    }
}
