/*
 * Instrument kinds, numbered 0 to 4.
 */
namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 类型
    /// </summary>
    public enum InstrumentalTypes
    {
        piano,
        singer,
        guita,
        drum,
        Bass
    }
}
