namespace FrameworkNs.ChannelNs
{
    /// <summary>
    /// Builds the channel the game runs on; registered in the framework's service container.
    /// </summary>
    public interface IChannelFactory
    {
        IChannel CreateProduct();
    }
}
