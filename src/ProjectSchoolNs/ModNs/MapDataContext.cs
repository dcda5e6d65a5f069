/*
 * Holds the ground, wall and furniture mod asset dictionaries for mods and, as each asset is
 * added, links its data to the actuator of the mod it came from. The handlers are attached once in
 * the constructor, so every asset added later is handled the same way.
 */
using FrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using ProjectSchoolNs.WorldNs.GroundNs;
using ProjectSchoolNs.WorldNs.WallNs;

namespace ProjectSchoolNs.ModNs
{
    public class MapDataContext : M_IMapDataContext
    {
        public readonly ModAssetDict<GroundModAsset> GroundModAssetDict = new ModAssetDict<GroundModAsset>();
        public readonly ModAssetDict<WallModAsset> WallModAssets = new ModAssetDict<WallModAsset>();
        public readonly ModAssetDict<FurnitureModAsset> FurnitureModAssets = new ModAssetDict<FurnitureModAsset>();

        IModAssetDict M_IMapDataContext.GroundModAssetDict => GroundModAssetDict;
        IModAssetDict M_IMapDataContext.WallModAssets => WallModAssets;
        IModAssetDict M_IMapDataContext.FurnitureModAssets => FurnitureModAssets;

        public MapDataContext()
        {
            // The added asset's mod location selects the actuator; if the mod runner has none for
            // it, sources is left as it was.
            GroundModAssetDict.OnAdded += (modAssetLocation, modAsset) =>
            {
                if (Singleton<ModManager>.Instance.ModRunner.TryGetModActuator(modAssetLocation.ModLocation,
                        out var actuator))
                {
                    modAsset.Data.sources = actuator;
                }
            };
            WallModAssets.OnAdded += (modAssetLocation, modAsset) =>
            {
                if (Singleton<ModManager>.Instance.ModRunner.TryGetModActuator(modAssetLocation.ModLocation,
                        out var actuator))
                {
                    modAsset.Data.sources = actuator;
                }
            };
            FurnitureModAssets.OnAdded += (modAssetLocation, modAsset) =>
            {
                if (Singleton<ModManager>.Instance.ModRunner.TryGetModActuator(modAssetLocation.ModLocation,
                        out var actuator))
                {
                    modAsset.Data.sources = actuator;
                }
            };
        }
    }
}
