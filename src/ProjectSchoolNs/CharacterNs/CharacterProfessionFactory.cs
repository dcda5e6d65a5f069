/*
 * Builds an empty profession object for a job type, covering student, teacher, other staff,
 * parent, president and NPC. Any other value yields null. The explicit IFactory method forwards
 * here.
 */
using FrameworkNs;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterProfessionFactory : Singleton<CharacterProfessionFactory>, IFactory<CharacterJobType, CharacterProfession>
    {
        public CharacterProfession CreateCharacterProfession(CharacterJobType characterJobType)
        {
            switch (characterJobType)
            {
                case CharacterJobType.student: return new Student();
                case CharacterJobType.teacher: return new Teacher();
                case CharacterJobType.otherStaff: return new OtherStaff();
                case CharacterJobType.parent: return new Parent();
                case CharacterJobType.president: return new President();
                case CharacterJobType.npc: return new NPC();
                default: return null;
            }
        }

        CharacterProfession IFactory<CharacterJobType, CharacterProfession>.CreateProduct(CharacterJobType type) => CreateCharacterProfession(type);
    }
}
