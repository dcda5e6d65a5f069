/*
 * Defines a map field layer asset type that adds its own array of furniture ids.
 */
namespace ProjectSchoolNs.WorldNs
{
    [UnityEngine.CreateAssetMenu(menuName = "DataTable/MapData/FurnitureResourceLayer")]
    public class FurnitureResourceLayer : MapFieldLayer
    {
        [FurnitureSelector]
        public long[] providerIds;
    }
}
