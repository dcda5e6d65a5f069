/*
 * Broad certificate categories numbered 0 to 11 by order. The four staff entries sit at 8 to 11,
 * while the matching CertificateType staff members are 19 to 22, so values do not cast directly
 * between the two enums.
 */
using ProjectSchoolNs;

namespace Zennerix.School.CertificateSystem
{
    /// <summary>
    /// 大类证书
    /// </summary>
    public enum CertificateBigType
    {
        [EnumLabel("校长")] principal,
        [EnumLabel("事务")] management,
        [EnumLabel("研究")] research,
        [EnumLabel("服务")] service,
        [EnumLabel("人文")] teaching_culture,
        [EnumLabel("科学")] teaching_science,
        [EnumLabel("艺术")] teaching_art,
        [EnumLabel("体育")] teaching_sports,
        [EnumLabel("警卫")] staff_security,
        [EnumLabel("医生")] staff_doctor,
        [EnumLabel("销售")] staff_sell,
        [EnumLabel("厨师")] staff_chef,
    }
}
