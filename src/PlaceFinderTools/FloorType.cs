namespace  PlaceFinderTools {
    public enum FloorType
    {
        indoor, // 室内
        outdoor, // 室外
        others, // 其他
        none, // 不计算地板类型
    }
}
