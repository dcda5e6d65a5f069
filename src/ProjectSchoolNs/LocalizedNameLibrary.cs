using System.Collections.Generic;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Name lookups for schools, characters and cats; any generator left unset makes its getter
    /// return null instead of throwing.
    /// </summary>
    public class LocalizedNameLibrary
    {
        public RandomNameGenerator school;
        public RandomNameGenerator character;
        public RandomNameGenerator cat;

        public string GetCharacter(CharacterNs.Sex sex)
        {
            return character?.GenerateName(sex == CharacterNs.Sex.male ? RandomNameType.maleName : RandomNameType.femaleName);
        }

        public string GetDefaultPresidentName(CharacterNs.Sex sex)
        {
            return character?.formatDict.GetValueOrDefault(sex == CharacterNs.Sex.male ? RandomNameType.maleName : RandomNameType.femaleName).defaultName;
        }
    }
}
