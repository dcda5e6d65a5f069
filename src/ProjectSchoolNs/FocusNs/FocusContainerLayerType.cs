/*
 * Focus layers 0 to 4 with MaxLayer at 5; LocalBase and Mask are aliases for layers 1 and 2.
 */
namespace ProjectSchoolNs.FocusNs
{
    public enum FocusContainerLayerType
    {
        Layer0 = 0,
        Layer1 = 1,
        Layer2 = 2,
        Layer3 = 3,
        Layer4 = 4,
        MaxLayer,
        LocalBase = Layer1,
        Mask = Layer2,
    }
}
