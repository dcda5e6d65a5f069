/*
 * Certificate kinds numbered by declaration order, so sportsHigh is 18 and the staff entries
 * continue explicitly at 19 to 22; inserting a member earlier would shift the implicit values and
 * collide with 19.
 */
namespace ProjectSchoolNs.CertificateNs
{
    public enum CertificateType
    {
        cultureMiddle,
        cultureLow,
        scienceMiddle,
        scienceLow,
        artsMiddle,
        artsLow,
        sportsMiddle,
        sportsLow,
        managementHigh,
        other,
        managementMiddle,
        service,    
        research,     
        president,
        managementLow,
        cultureHigh,
        scienceHigh,
        artsHigh,
        sportsHigh,
        staff_security = 19,
        staff_doctor = 20,
        staff_sell = 21,
        staff_chef = 22,
    }
}
