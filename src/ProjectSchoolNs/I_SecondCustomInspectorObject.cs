namespace ProjectSchoolNs
{
    /// <summary>
    /// 在第二检视面板中用自己的检视内容显示的对象（如组织的加工部件）
    /// </summary>
    public interface I_SecondCustomInspectorObject : I_CustomInspectorObject
    {
    }
}
