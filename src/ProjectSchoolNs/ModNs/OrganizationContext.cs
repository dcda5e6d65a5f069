/*
 * Holds the organization composition and club mod asset dictionaries for mods and stamps each
 * added asset with the actuator of its source mod.
 */
using FrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.ModNs
{
    public class OrganizationContext : M_IOrganizationContext
    {
        public readonly ModAssetDict<OrganizationCompositionModAsset> OrganizationCompositionModAssets = new();
        public readonly ModAssetDict<ClubModAsset> ClubModAssets = new();
        
        IModAssetDict M_IOrganizationContext.OrganizationCompositionModAssets => OrganizationCompositionModAssets;
        IModAssetDict M_IOrganizationContext.ClubModAssets => ClubModAssets;

        public OrganizationContext()
        {
            // Both handlers are attached once here; when the mod runner finds no actuator for the
            // asset's mod location, Sources is left unchanged.
            OrganizationCompositionModAssets.OnAdded += (modAssetLocation, modAsset) =>
            {
                if (Singleton<ModManager>.Instance.ModRunner.TryGetModActuator(modAssetLocation.ModLocation, out var actuator))
                {
                    modAsset.Sources = actuator;
                }
            };
            ClubModAssets.OnAdded += (modAssetLocation, modAsset) =>
            {
                if (Singleton<ModManager>.Instance.ModRunner.TryGetModActuator(modAssetLocation.ModLocation, out var actuator))
                {
                    modAsset.Sources = actuator;
                }
            };
        }
    }
}
