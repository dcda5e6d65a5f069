/*
 * Controller select modes, including two combined modes that pair with Click.
 */
namespace ProjectSchoolNs.FocusNs
{
    public enum ControllerSelectMode
    {
        Focus,
        Select,
        Click,
        Focus_Click,
        Select_Click,
    }
}
