/*
 * Love ranks; None is 0 and the default.
 */
namespace ProjectSchoolNs.RelationshipNs
{
    public enum LoveRank
    {
        None,
        HiddenLove,
        Lover,
    }
}
