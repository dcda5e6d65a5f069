/*
 * Gives mods that carry character, stature, part or part group assets the extended character
 * function, which on init registers the game's four character asset dictionaries as used.
 */
using System.Collections.Generic;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;

namespace ProjectSchoolNs.CharacterNs
{
    public sealed class ExCharacterFunction : BootableModFunctionBase
    {
        protected override void OnInit()
        {
            base.OnInit();
            // Without a game context in the runner, nothing is registered.
            if (!context.RunnerContext.TryGetContext(out M_IGameContext gameContext))
            {
                return;
            }

            ReigsterUsedModAssetDict(gameContext.CharacterContext.CharacterModAssets);
            ReigsterUsedModAssetDict(gameContext.CharacterContext.CharacterStatureModAssets);
            ReigsterUsedModAssetDict(gameContext.CharacterContext.CharacterPartModAssets);
            ReigsterUsedModAssetDict(gameContext.CharacterContext.CharacterPartGroupModAssets);
        }

        protected override string OnGetDescription()
        {
            return "拓展角色功能";
        }

        private class Factory : ModFunctionFactory
        {
            public override void CreateFunctions(IMod mod, ICollection<IModFunction> functions)
            {
                // The function is added only when the mod's asset holder reports assets of the
                // listed types.
                if (mod.AssetHolder.HasAssets(new[]
                    {
                        "Character", "CharacterStature",
                        CharacterPartModAsset.TypeString, "CharacterPartGroup"
                    }))
                {
                    functions.Add(new ExCharacterFunction());
                }
            }
        }
    }
}
