using System.Collections;

namespace FrameworkNs.ChannelNs
{
    /// <summary>
    /// Builds the current channel with the registered IChannelFactory and sets it up.
    /// </summary>
    public class DistributeChannelManager
    {
        public IChannel Current { get; private set; }

        public bool IsSetup => Current != null && Current.IsSetup;

        public IEnumerator InitAsync()
        {
            var factory = Framework.ServiceContainer.Resolve<IChannelFactory>();
            Current = factory.CreateProduct();
            if (Current != null)
            {
                yield return Current.InitAsync();
            }
        }
    }
}
