/*
 * Boot function that the factory creates for mods whose asset holder passes HasAssets for the
 * "Organization" and "Club" types. On init it registers both organization asset dictionaries from
 * the game context as used, unless no game context is available.
 */
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using System.Collections.Generic;

namespace ProjectSchoolNs.ModNs
{
    public class ExOrganizationFunction : BootableModFunctionBase
    {
        private class Factory : ModFunctionFactory
        {
            public override void CreateFunctions(IMod mod, ICollection<IModFunction> functions)
            {
                // Whether both types or either one must be present is decided by HasAssets on the
                // holder, not here.
                if (mod.AssetHolder.HasAssets(new[] { "Organization", "Club" }))
                {
                    functions.Add(new ExOrganizationFunction());
                }
            }
        }
        protected override void OnInit()
        {
            base.OnInit();
            if (!context.RunnerContext.TryGetContext(out M_IGameContext gameContext))
                return;

            // Both dictionaries are registered: organization compositions first, then clubs.
            ReigsterUsedModAssetDict(gameContext.OrganizationContext.OrganizationCompositionModAssets);
            ReigsterUsedModAssetDict(gameContext.OrganizationContext.ClubModAssets);
        }
        protected override string OnGetDescription()
        {
            return "拓展组织功能";
        }
    }
}
