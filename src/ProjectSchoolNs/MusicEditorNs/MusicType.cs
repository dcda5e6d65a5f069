/*
 * Music kinds Song and Ringtones.
 */
namespace ProjectSchoolNs.MusicEditorNs
{
    public enum MusicType
    {
        Song,
        Ringtones,
    }
}
