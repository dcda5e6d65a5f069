namespace FrameworkNs.ChannelNs.StatisticsNs
{
    /// <summary>
    /// One platform statistic; setting the value stores it on the platform.
    /// </summary>
    public interface IStatisticsElement
    {
        int IntValue { get; set; }
    }
}
