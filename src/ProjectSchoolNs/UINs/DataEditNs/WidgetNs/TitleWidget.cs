/*
 * A static heading in the edit form that is always configured and valid.
 */
namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class TitleWidget : BaseWidget
    {
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = true;
            return true;
        }
    }
}
