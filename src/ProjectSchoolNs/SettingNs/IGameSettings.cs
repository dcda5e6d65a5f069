/*
 * Setting property with an Init taking a new-setting flag.
 */
using FrameworkNs.SettingNs;

namespace ProjectSchoolNs.SettingNs
{
    public interface IGameSettings : ISettingProperty
    {
        void Init(bool isNewSetting);
    }
}
