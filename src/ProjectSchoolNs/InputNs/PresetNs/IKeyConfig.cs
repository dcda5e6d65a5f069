/*
 * Contract exposing an action description info.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.InputNs.PresetNs
{
    public interface IKeyConfig
    {
        ActionDescriptionInfo DescInfo { get; }
    }
}
