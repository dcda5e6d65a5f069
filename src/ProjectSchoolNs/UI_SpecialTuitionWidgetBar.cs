/*
 * Inherits all of UI_ProcessWidgetBar's behaviour without changes.
 */
namespace ProjectSchoolNs
{
    public class UI_SpecialTuitionWidgetBar : UI_ProcessWidgetBar
    {

    }

}
