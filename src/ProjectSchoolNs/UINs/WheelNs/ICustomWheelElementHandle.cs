/*
 * Wheel entry with a name, a display flag, a red-point name and an action.
 */
namespace ProjectSchoolNs.UINs.WheelNs
{
    public interface ICustomWheelElementHandle
    {
        string Name { get; }
        bool CanDisplay { get; }
        string RedPointFullName { get; }
        void Do();
    }
}
