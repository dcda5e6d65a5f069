
/*
 * A button type that adds nothing to CommonButton.
 */
namespace ProjectSchoolNs.UINs
{
    public class SocialSelection : CommonButton
    {
    }
}
