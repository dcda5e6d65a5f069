/*
 * Research states from NotStarted to Finish, with Pause in between.
 */
namespace ProjectSchoolNs.TechnologyNs
{

    public enum TechnologyItemResearchState
    {
        NotStarted,
        Researching,
        Pause,
        Finish,
    }

}
