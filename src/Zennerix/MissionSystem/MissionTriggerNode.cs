/*
 * Base class for mission trigger nodes. Subclasses call Invok for a normal firing and Reentrant
 * for a repeat firing, and each sends control out of its own link port.
 */
using XNode;

namespace Zennerix.MissionSystem
{

    public abstract class MissionTriggerNode : MissionGraphNode, I_MissionTrigger
    {
        [Node.OnlyLable]
        public MissionActionLink onTrigger;
        [Node.OnlyLable]
        public MissionActionLink onReentrant;
        public void Invok()
        {
            // nameof keeps the port name passed here in step with the field that defines the port.
            TryActionConnectNode(nameof(onTrigger));
        }
        public void Reentrant()
        {
            TryActionConnectNode(nameof(onReentrant));
        }
    }

}
