/*
 * Relation ranks from breakOff at 0 to cooperativePartner at 4.
 */
namespace ProjectSchoolNs.OtherForcesNs
{
    public enum OtherForcesRelationRank
    {
        breakOff = 0,
        discontented = 1,
        general = 2,
        friendly = 3,
        cooperativePartner = 4,
    }

}
