/*
 * Technology event keys for research progress and research state changes.
 */
namespace ProjectSchoolNs.EventNs
{

    public enum TechnologyLogicEvent
    {
        OnResearchProgressChanged,
        OnResearchStateChanged,
    }
}
