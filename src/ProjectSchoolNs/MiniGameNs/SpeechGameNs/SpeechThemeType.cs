/*
 * Speech theme kinds; None is 0, then four themes at 1 to 4.
 */
namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    public enum SpeechThemeType
    {
        None = 0,

        Exam = 1,

        Satisfaction = 2,

        Teaching = 3,

        Discipline = 4,
    }
}
