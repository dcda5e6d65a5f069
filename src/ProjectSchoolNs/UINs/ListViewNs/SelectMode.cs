namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// Members take values 0 to 2 in order; Select is 0 and the default.
    /// </summary>
    public enum SelectMode
    {
        Select, // 选中
        Single, // 单选
        Mutiple // 多选
    }
}
