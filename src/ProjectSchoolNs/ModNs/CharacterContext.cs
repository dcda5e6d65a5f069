/*
 * Exposes the character-related mod asset dictionaries to mods through M_ICharacterContext, each
 * explicit member returning the matching public field.
 */
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.ModNs
{
    public class CharacterContext : M_ICharacterContext
    {
        public readonly ModAssetDict<CharacterModAsset> CharacterModAssets = new();
        public readonly ModAssetDict<CharacterStatureModAsset> CharacterStatureModAssets = new();
        public readonly ModAssetDict<CharacterPartModAsset> CharacterPartModAssets = new();
        public readonly ModAssetDict<CharacterPartGroupModAsset> CharacterPartGroupModAssets = new();

        IModAssetDict M_ICharacterContext.CharacterModAssets => CharacterModAssets;
        IModAssetDict M_ICharacterContext.CharacterStatureModAssets => CharacterStatureModAssets;
        IModAssetDict M_ICharacterContext.CharacterPartModAssets => CharacterPartModAssets;
        IModAssetDict M_ICharacterContext.CharacterPartGroupModAssets => CharacterPartGroupModAssets;

        /// <summary>
        /// Always reports no character: for any id, the out value is null and the result is false.
        /// </summary>
        public bool TryGetCharcter(long id, out M_ICharacter character)
        {
            character = null;
            return false;
        }
    }
}
