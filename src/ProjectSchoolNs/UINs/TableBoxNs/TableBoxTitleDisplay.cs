/*
 * Title display choices for a table box, including number, capacity or hidden.
 */
namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public enum TableBoxTitleDisplay
    {
        OnlyTitle,
        Hide,
        TitleAndNumber,
        TitleAndCapacity
    }
}
