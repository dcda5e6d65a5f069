/*
 * ScriptableObject asset holding the two lists of property config blocks. CharacterPropertyModule
 * loads both lists into a dictionary keyed by name, and on a shared name an entry from the second
 * list overwrites one from the first.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;


namespace ProjectSchoolNs
{
    [CreateAssetMenu(fileName ="CharacterCustomPropertyConfig",menuName = "DataTable/Character/CharacterCustomPropertyConfig")]
    public class CharacterCustomPropertyConfig:ScriptableObject,IConfig
    {
        [I18nText]
        public List<CustomPropertyConfigBlock> ConfigBlocks1;
        [I18nText]
        public List<NoJobProperty.NoJobPropertyConfig> ConfigBlocks2;
    }
}
