/*
 * Boot function that the factory creates only for mods holding a "MusicScore" asset. On init it
 * registers the game context's music asset dictionary as used, or stops after the base init when
 * the runner context has no game context.
 */
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using System.Collections.Generic;

namespace ProjectSchoolNs.ModNs
{
    public class ExMusicFunction : BootableModFunctionBase
    {
        private class Factory : ModFunctionFactory
        {
            public override void CreateFunctions(IMod mod, ICollection<IModFunction> functions)
            {
                // The asset type is matched here by a literal string, not by a TypeString
                // constant, so it must match the music asset's type name exactly.
                if (!mod.AssetHolder.HasAsset("MusicScore"))
                    return;

                functions.Add(new ExMusicFunction());
            }
        }

        protected override void OnInit()
        {
            base.OnInit();
            if (!context.RunnerContext.TryGetContext(out M_IGameContext gameContext))
                return;

            ReigsterUsedModAssetDict(gameContext.MusicContext.MusicModAssets);
        }

        protected override string OnGetDescription()
        {
            return "拓展音乐功能";
        }
    }
}
