/*
 * Relation count event kinds; none is 0.
 */
namespace ProjectSchoolNs.RelationshipNs
{
    public enum RelationCountEventEnum
    {
        none = 0,
        firend = 1,
        loseFriend = 2,
        confessFail = 3,
    }
}
