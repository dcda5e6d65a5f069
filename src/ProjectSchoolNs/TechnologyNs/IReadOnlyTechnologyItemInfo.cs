/*
 * Read-only view of a technology item: id, stage info, node data, unlock and research states,
 * progress, and purchase flag.
 */
using Zennerix.School.Subject;

namespace ProjectSchoolNs.TechnologyNs
{
    public interface IReadOnlyTechnologyItemInfo
    {
        long Id { get; }
        bool IsStage { get; }
        int Stage { get; }
        TechnologyNode Data { get; }
        TechnologyItemUnlockState UnlockState { get; }
        TechnologyItemResearchState ResearchState { get; }
        float Progress { get; }
        bool HasBeenPurchased { get; }
    }
}
