/*
 * Groups the mod asset dictionaries the game exposes by area: organizations, characters, map data,
 * icons and music, each as an IModAssetDict property. The mission and item contexts declare no
 * members. The character context also looks characters up by id. Mods reach these tables through
 * the sub-contexts of M_IGameContext.
 */
using ModFrameworkNs.Publish;

namespace ProjectSchoolModNs.Publish
{
    /// <summary>
    /// 组织的模组资产表
    /// </summary>
    public interface M_IOrganizationContext
    {
        IModAssetDict OrganizationCompositionModAssets { get; }

        IModAssetDict ClubModAssets { get; }
    }

    /// <summary>
    /// 角色的模组资产表
    /// </summary>
    public interface M_ICharacterContext
    {
        IModAssetDict CharacterModAssets { get; }

        IModAssetDict CharacterStatureModAssets { get; }

        IModAssetDict CharacterPartModAssets { get; }

        IModAssetDict CharacterPartGroupModAssets { get; }

        /// <summary>
        /// Reports whether a character with this id was found and hands it out through character.
        /// </summary>
        bool TryGetCharcter(long id, out M_ICharacter character);
    }

    /// <summary>
    /// 游戏中的一个角色
    /// </summary>
    public interface M_ICharacter
    {
    }

    /// <summary>
    /// 任务（游戏暂未公开）
    /// </summary>
    public interface M_IMissionContext
    {
    }

    /// <summary>
    /// 物品（游戏暂未公开）
    /// </summary>
    public interface M_IItemContext
    {
    }

    /// <summary>
    /// 地图的模组资产表
    /// </summary>
    public interface M_IMapDataContext
    {
        IModAssetDict FurnitureModAssets { get; }

        IModAssetDict GroundModAssetDict { get; }

        IModAssetDict WallModAssets { get; }
    }

    /// <summary>
    /// 图标的模组资产表
    /// </summary>
    public interface M_ITextureContext
    {
        IModAssetDict DynamicIconModAssets { get; }
    }

    /// <summary>
    /// 音乐的模组资产表
    /// </summary>
    public interface M_IMusicContext
    {
        IModAssetDict MusicModAssets { get; }
    }
}
