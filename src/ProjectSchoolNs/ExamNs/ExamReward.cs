/*
 * Serializable reward records carrying a display name, an amount and a character count; one is for
 * gold and the other also names a currency type.
 */
using System;
using ProjectSchoolNs.SchoolNs;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 考试金币奖励
    /// </summary>
    [Serializable]
    public struct ExamGoldReward
    {
        public string DisplayName;
        public int Amount;
        public int CharcterCount;

        /// <summary>
        /// Parameters run name, count, amount while the fields list amount before count, so callers
        /// pass the count second.
        /// </summary>
        public ExamGoldReward(string displayName, int charcterCount, int amount)
        {
            DisplayName = displayName;
            Amount = amount;
            CharcterCount = charcterCount;
        }
    }

    /// <summary>
    /// 考试贡献奖励
    /// </summary>
    [Serializable]
    public struct ExamContributionReward
    {
        public string DisplayName;
        public CurrencyType CurrencyType;
        public int Amount;
        public int CharcterCount;

        /// <summary>
        /// Same argument order as ExamGoldReward, with the currency type placed before the count.
        /// </summary>
        public ExamContributionReward(string displayName, CurrencyType currencyType, int charcterCount, int amount)
        {
            DisplayName = displayName;
            CurrencyType = currencyType;
            Amount = amount;
            CharcterCount = charcterCount;
        }
    }
}
