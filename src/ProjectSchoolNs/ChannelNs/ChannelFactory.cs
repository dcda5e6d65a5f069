/*
 * Creates the distribution channel; each call returns a new SteamChannel instance.
 */
using FrameworkNs.ChannelNs;
using ProjectSchoolNs.ChannelNs.SteamNs;

namespace ProjectSchoolNs.ChannelNs
{
    /// <summary>
    /// 渠道工厂
    /// </summary>
    public class ChannelFactory : IChannelFactory
    {
        public IChannel CreateProduct()
        {
            return new SteamChannel();
        }
    }
}
