namespace FrameworkNs.ChannelNs.AchievementNs
{
    /// <summary>
    /// One platform achievement; setting IsAchieved unlocks or relocks it.
    /// </summary>
    public interface IAchievementElement
    {
        bool IsAchieved { get; set; }
    }
}
