/*
 * Gathers the game-side contexts offered to mods and keeps a list of published objects. Each
 * context is created once along with the GameContext and exposed through the interface; the
 * mission and item contexts return null. RegisterPublish and UnregisterPublish maintain the
 * Publish list, which mods see as read-only.
 */
using System.Collections.Generic;
using ProjectSchoolModNs.Publish;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.ModNs
{
    internal class GameContext : M_IGameContext
    {
        public readonly OrganizationContext  OrganizationContext    = new OrganizationContext();
        public readonly TextureContext       TextureContext         = new TextureContext();
        public readonly ModuleContext ModuleContext   = new ModuleContext();
        public readonly LocalizationContext  LocalizationContext    = new LocalizationContext();
        public readonly TimeContext TimeContext       = new TimeContext();
        public readonly UIContext UIContext         = new UIContext();
        public readonly CharacterContext CharacterContext  = new CharacterContext();
        public readonly MapDataContext       MapDataContext         = new MapDataContext();
        public readonly MusicContext         MusicContext           = new MusicContext();

        /// <summary>
        /// Published objects, kept unique by reference through RegisterPublish.
        /// </summary>
        public List<object> Publish = new List<object>();

        IReadOnlyList<object> M_IGameContext.Publish => Publish;
        M_IOrganizationContext M_IGameContext.OrganizationContext => OrganizationContext;
        M_ICharacterContext M_IGameContext.CharacterContext => CharacterContext;
        M_IMissionContext M_IGameContext.MissionContext => null;
        M_IMapDataContext M_IGameContext.MapDataContext => MapDataContext;
        M_IItemContext M_IGameContext.ItemContext => null;
        M_ITextureContext M_IGameContext.TextureContext => TextureContext;
        M_IModuleContext M_IGameContext.ModuleContext => ModuleContext;
        M_ILocalizationContext M_IGameContext.LocalizationContext => LocalizationContext;
        M_ITimeContext M_IGameContext.TimeContext => TimeContext;
        M_IUIContext M_IGameContext.UIContext => UIContext;
        M_IMusicContext M_IGameContext.MusicContext => MusicContext;

        /// <summary>
        /// Rejects null and any object already in the list, comparing by reference; returns true
        /// only when the object is added.
        /// </summary>
        public bool RegisterPublish(object publish)
        {
            if (publish == null) return false;
            foreach (var p in Publish)
            {
                if (p == publish) return false;
            }
            Publish.Add(publish);
            return true;
        }

        public bool UnregisterPublish(object publish)
        {
            if (publish == null) return false;
            // Returns false for an object that is not in the list.
            return Publish.Remove(publish);
        }
    }
}
