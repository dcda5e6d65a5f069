/*
 * Exposes the music score mod asset dictionary to mods through M_IMusicContext.
 */
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;

namespace ProjectSchoolNs.ModNs
{
    public class MusicContext : M_IMusicContext
    {
        public readonly ModAssetDict<MusicModAsset> MusicModAssets = new();
        
        IModAssetDict M_IMusicContext.MusicModAssets => MusicModAssets;
        
    }
}
