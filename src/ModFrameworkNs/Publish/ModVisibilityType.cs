/*
 * Lists the visibility choices for a mod after it is uploaded.
 */
namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 上传到渠道后的可见范围
    /// </summary>
    public enum ModVisibilityType
    {
        Public,
        FriendsOnly,
        Private,
        Unlisted,
    }
}
