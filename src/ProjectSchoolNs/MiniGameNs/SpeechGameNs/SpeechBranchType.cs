/*
 * Speech branch kinds; Default is 0, and ChooseTopic and ChooseTheme are pinned at 5 and 6.
 */
namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    public enum SpeechBranchType
    {
        Default = 0,


        ChooseTopic = 5,
        ChooseTheme = 6,

    }
}
