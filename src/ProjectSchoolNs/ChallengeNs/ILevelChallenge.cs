/*
 * Level-based challenge with a minimum and maximum level, a validity check, and a per-level
 * configuration lookup.
 */
namespace ProjectSchoolNs.ChallengeNs
{
    public interface ILevelChallenge
    {
        int MinLevel { get; }
        int MaxLevel { get; }

        bool IsValid(int level);

        LevelChallengeConfig GetLevelConfig(int level);
    }
}
