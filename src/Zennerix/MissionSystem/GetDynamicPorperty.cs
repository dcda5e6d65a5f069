using XNode;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// Gives the value kept under Key in the current mission's dynamic property store to the input
    /// wired to its output, as SetDynamicPorperty writes one (the cat of the adoption mission).
    /// </summary>
    [Node.NodeWidth(500)]
    public class GetDynamicPorperty : MissionGraphNode
    {
        public string Key;
        [Output] public object Value;

        protected override object OnGetValue(NodePort port)
        {
            return CurrentMission.porperty.GetPorpertyValue(Key);
        }
    }
}
