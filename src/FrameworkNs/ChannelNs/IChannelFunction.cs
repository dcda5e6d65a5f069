namespace FrameworkNs.ChannelNs
{
    /// <summary>
    /// A service that a distribution channel may or may not offer.
    /// </summary>
    public interface IChannelFunction
    {
        bool IsSupported { get; }
    }
}
