/*
 * Contract exposing cross-level navigation options.
 */
namespace ProjectSchoolNs.FocusNs
{
    public interface ICrossLevelNavigateOptionsHolder
    {
        CrossLevelNavigateOptions CrossLevelNavigateOptions { get; }
    }
}
