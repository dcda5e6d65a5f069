/*
 * Live vote states from NotStarted through Voting to End.
 */
namespace ProjectSchoolNs.LiveNs
{
    public enum LiveVoteState
    {
        NotStarted,
        Voting,
        End
    }
}
