namespace FrameworkNs.ChannelNs.AchievementNs
{
    /// <summary>
    /// The channel's achievements, by their platform name.
    /// </summary>
    public interface IAchievementChannelFunction : IChannelFunction
    {
        bool TryGetAchievement(string achievementName, out IAchievementElement element);

        /// <summary>
        /// Clears every achievement and statistic of the player on the platform.
        /// </summary>
        void ResetAllStats();
    }
}
