/*
 * Placeholder enum whose only member is none, at 0.
 */
namespace ProjectSchoolNs.RelationshipNs
{
    public enum OtherRelationEventEnum
    {
        none = 0,
    }
}
