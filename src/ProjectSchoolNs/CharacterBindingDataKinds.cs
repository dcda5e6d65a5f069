/*
 * Two sources of actors for a cutscene binding, each returning a list of character entities while
 * honouring a shared blackList: one looks up the named specified characters, the other hands a
 * count, condition group and suitable-group type to CharacterFinder.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    public class SpecifiedCharacterCharacterBindingData : CharacterBindingData
    {
        [SpecifiedCharacterSelecter]
        public string[] characters;

        public override List<CharacterEntity> GetData(HashSet<CharacterEntity> blackList)
        {
            var ret = new List<CharacterEntity>();
            foreach (var k in characters)
            {
                var c = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(k);
                // HashSet.Add returns false when the entity is already in blackList, so a
                // character claimed by an earlier binding, or named twice here, is skipped. A
                // successful add also claims it for every later binding.
                if (blackList.Add(c))
                {
                    ret.Add(c);
                }
            }
            return ret;
        }
    }

    public class FindCharacterBindingData : CharacterBindingData
    {
        public int count;
        public CharacterConditionGroup condition;
        public SuitableGroupType suitableGroupType;

        public override List<CharacterEntity> GetData(HashSet<CharacterEntity> blackList)
        {
            return CharacterFinder.FindCharacter(count, condition, suitableGroupType, blackList);
        }
    }
}
