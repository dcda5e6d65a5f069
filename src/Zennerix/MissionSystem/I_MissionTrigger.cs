/*
 * Mission trigger that exposes a single parameterless Invok call.
 */
namespace  Zennerix.MissionSystem
{
    public interface I_MissionTrigger
    {
        void Invok();
    }
}
