/*
 * Cross-level navigation policy: all, none, whitelist or blacklist.
 */
namespace ProjectSchoolNs.FocusNs
{
    public enum CrossLevelNavMode
    {
        All,
        None,
        Whitelist,
        Blacklist,
    }
}
