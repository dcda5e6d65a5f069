/*
 * Speech states with None at 0 and twelve states at 1 to 12; member names are Chinese identifiers
 * and must be referenced exactly as written.
 */
namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{

    public enum SpeechStateID
    {
        None = 0,



        悲痛 = 1,
        消沉 = 2,
        平静 = 3,
        满意 = 4,
        兴奋 = 5,
        愤怒 = 6,
        疑惑 = 7,
        尴尬 = 8,
        骄傲 = 9,
        专注 = 10,
        自信 = 11,
        愧疚 = 12,
    }

}
