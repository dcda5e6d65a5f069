/*
 * Config block marked for I18n text that exposes a config name and a value rate.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    [I18nText]
    public interface ICustomPropertyConfigBlock
    {
        string ConfigName { get; }
        
        float ValueRate { get; }
    }
}
