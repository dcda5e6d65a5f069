/*
 * Mission action that is invoked with a port name argument.
 */
namespace Zennerix.MissionSystem
{
    public interface I_MissionAction
    {
        void Action(string portName);
    }
}
