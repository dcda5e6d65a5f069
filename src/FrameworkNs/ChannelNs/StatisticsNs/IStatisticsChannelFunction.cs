namespace FrameworkNs.ChannelNs.StatisticsNs
{
    /// <summary>
    /// The channel's player statistics, by their platform name.
    /// </summary>
    public interface IStatisticsChannelFunction : IChannelFunction
    {
        bool TryGetStatistics(string statisticsName, ref IStatisticsElement element);

        void ResetAllStats();
    }
}
