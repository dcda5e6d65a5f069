/*
 * Base for the data sources a character binding draws on; subclasses return candidate characters,
 * leaving out any that appear in the blacklist.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    /// <summary>
    /// CharacterBinding 中需要绑定data的类
    /// </summary>
    public abstract class CharacterBindingData
    {
        public string actorName;
        public float priority;
        public abstract System.Collections.Generic.List<CharacterEntity> GetData(HashSet<CharacterEntity> blackList);
    }
}
