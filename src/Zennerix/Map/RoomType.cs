/*
 * Labelled room categories: indoor, outdoor, don't care, and path.
 */
using ProjectSchoolNs;

namespace Zennerix.Map
{
    public enum roomType
    {
        [EnumLabel("室内")] inside,
        [EnumLabel("室外")] outside,
        [EnumLabel("不关心")] noCare,
        [EnumLabel("道路")] path,
    }
}
