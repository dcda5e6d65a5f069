/*
 * Lets a widget report whether its current state is valid.
 */
namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public interface IValidWidget
    {
        bool IsValid();
    }
}
