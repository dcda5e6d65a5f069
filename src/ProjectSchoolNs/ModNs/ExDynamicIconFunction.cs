/*
 * A mod function created only for mods that hold a "DynamicIcon" asset; on init it registers the
 * game's dynamic icon dictionary as one it uses.
 */
using System.Collections.Generic;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;

namespace ProjectSchoolNs.ModNs
{
    public class ExDynamicIconFunction : BootableModFunctionBase
    {
        protected override void OnInit()
        {
            base.OnInit();
            // Without a game context in the runner, nothing is registered.
            if (!context.RunnerContext.TryGetContext(out M_IGameContext gameContext))
                return;
            ReigsterUsedModAssetDict(gameContext.TextureContext.DynamicIconModAssets);
        }

        private class Factory : ModFunctionFactory
        {
            public override void CreateFunctions(IMod mod, ICollection<IModFunction> functions)
            {
                if (mod.AssetHolder.HasAsset("DynamicIcon"))
                {
                    functions.Add(new ExDynamicIconFunction());
                }
            }
        }

        protected override string OnGetDescription()
        {
            return "拓展图标";
        }
    }
}
