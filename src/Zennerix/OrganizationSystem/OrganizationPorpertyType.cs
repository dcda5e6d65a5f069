/*
 * Organization property flags; only two bits are defined, 4096 and 256.
 */
using ProjectSchoolNs;
using System;

namespace Zennerix.OrganizationSystem
{
    [Flags]
    public enum OrganizationPorpertyType
    {
        [EnumLabel("升级点")]
        LevelPoints升级点 = 4096,
        [EnumLabel("美观")]
        Beautiful美观 = 256,
    }
}
