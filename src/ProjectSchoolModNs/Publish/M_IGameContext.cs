/*
 * Gathers what the game exposes to mods: one sub-context per area, read through properties, plus a
 * list of objects that mods register and unregister. Per the summary an area the game lacks reads
 * as null, so callers check before use.
 */
using System.Collections.Generic;

namespace ProjectSchoolModNs.Publish
{
    /// <summary>
    /// 游戏公开给模组的总接口，各部分为子接口；没有的部分为 null
    /// </summary>
    public interface M_IGameContext
    {
        /// <summary>
        /// 模组登记的公开对象
        /// </summary>
        IReadOnlyList<object> Publish { get; }

        M_IOrganizationContext OrganizationContext { get; }

        M_ICharacterContext CharacterContext { get; }

        M_IMissionContext MissionContext { get; }

        M_IMapDataContext MapDataContext { get; }

        M_IItemContext ItemContext { get; }

        M_ITextureContext TextureContext { get; }

        M_IModuleContext ModuleContext { get; }

        M_ILocalizationContext LocalizationContext { get; }

        M_ITimeContext TimeContext { get; }

        M_IUIContext UIContext { get; }

        M_IMusicContext MusicContext { get; }

        bool RegisterPublish(object publish);

        bool UnregisterPublish(object publish);
    }
}
