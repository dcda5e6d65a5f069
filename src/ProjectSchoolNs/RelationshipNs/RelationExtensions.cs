/*
 * Extension check on RelationRank that is true only for the hiddenLove and lover ranks.
 */
namespace ProjectSchoolNs.RelationshipNs
{
    public static class RelationExtensions
    {
        public static bool isLoverOrHiddenLove(this RelationRank rank)
        {
            return rank == RelationRank.hiddenLove || rank == RelationRank.lover;
        }
    }
}
