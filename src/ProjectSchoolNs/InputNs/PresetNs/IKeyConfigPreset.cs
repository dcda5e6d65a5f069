/*
 * Contract exposing one key config.
 */
namespace ProjectSchoolNs.InputNs.PresetNs
{
    public interface IKeyConfigPreset
    {
        IKeyConfig KeyConfig { get; }
    }
}
