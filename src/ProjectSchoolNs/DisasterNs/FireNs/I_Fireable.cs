/*
 * Contract exposing a settable float fire coefficient.
 */
namespace ProjectSchoolNs.DisasterNs.FireNs
{
    public interface I_Fireable
    {
        float FireCoefficient { get;set; }
    }
}
