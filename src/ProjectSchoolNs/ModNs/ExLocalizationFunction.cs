/*
 * Boot function that the factory creates only when a mod holds an asset of the localization type.
 * On init it asks the runner context for the game context and registers that context's
 * localization asset dictionary as used by this function. Without a game context it stops after
 * the base init.
 */
using FrameworkNs.LocalizationNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public sealed class ExLocalizationFunction : BootableModFunctionBase
    {
        private class Factory : ModFunctionFactory
        {
            public override void CreateFunctions(IMod mod, ICollection<IModFunction> functions)
            {
                if (mod.AssetHolder.HasAsset(LocalizationModAsset.TypeString))
                {
                    functions.Add(new ExLocalizationFunction());
                }
            }
        }
        protected override void OnInit()
        {
            base.OnInit();
            if (!context.RunnerContext.TryGetContext(out M_IGameContext gameContext))
                return;

            ReigsterUsedModAssetDict(gameContext.LocalizationContext.LocalizationModAssets);
        }
        protected override string OnGetDescription()
        {
            return "拓展本地化";
        }
    }
}
