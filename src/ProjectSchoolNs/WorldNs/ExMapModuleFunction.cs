/*
 * Registers a mod's ground, wall and furniture assets with the map data when the mod carries them.
 * The nested factory adds this function only when the mod's asset holder reports Ground, Wall and
 * Furniture assets. OnInit then looks up the game context and hands the three mod asset
 * collections to ReigsterUsedModAssetDict.
 */
using System.Collections.Generic;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class ExMapModuleFunction : BootableModFunctionBase
    {
        class Factory : ModFunctionFactory
        {
            public override void CreateFunctions(
                IMod mod,
                ICollection<IModFunction> functions)
            {
                if (mod.AssetHolder.HasAssets("Ground", "Wall", "Furniture"))
                {
                    functions.Add(new ExMapModuleFunction());
                }
            }
        }

        protected override void OnInit()
        {
            base.OnInit();
            if (!context.RunnerContext.TryGetContext<M_IGameContext>(out var gameContext))
            {
                // Without a game context nothing is registered.
                return;
            }
            ReigsterUsedModAssetDict(gameContext.MapDataContext.GroundModAssetDict);
            ReigsterUsedModAssetDict(gameContext.MapDataContext.WallModAssets);
            ReigsterUsedModAssetDict(gameContext.MapDataContext.FurnitureModAssets);
        }

        protected override string OnGetDescription()
        {
            return "拓展地图功能";
        }
    }
}
