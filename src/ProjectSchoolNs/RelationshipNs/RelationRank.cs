namespace ProjectSchoolNs.RelationshipNs
{
    /// <summary>
    /// Values are explicit and stored, so change none of them.
    /// </summary>
    public enum RelationRank
    {
        //敌对
        enemy = 0,

        //反感
        Hate = 1,

        //一般
        normal = 2,

        //友善
        friend = 3,

        //挚友
        crony = 4,

        //暗恋-> 从这个等级开始是恋情
        hiddenLove = 5,

        //恋人
        lover = 6,

        //生死之交
        bestFriend = 7,
    }
}
