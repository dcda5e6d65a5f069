using System;
using System.Collections;
using FrameworkNs.ChannelNs.AchievementNs;
using FrameworkNs.ChannelNs.DLCNs;
using FrameworkNs.ChannelNs.StatisticsNs;

namespace FrameworkNs.ChannelNs
{
    /// <summary>
    /// The platform the game is distributed on: its player, achievements, statistics, DLC and
    /// on-screen keyboard. The game quits when the channel is not set up after InitAsync.
    /// </summary>
    public interface IChannel
    {
        ChannelDescription Description { get; }

        bool IsSetup { get; }

        /// <summary>
        /// The player's id on the platform; empty when unknown.
        /// </summary>
        string PlayerId { get; }

        IAchievementChannelFunction Achievement { get; }

        IStatisticsChannelFunction Statistics { get; }

        IDLCChannelFunction DLC { get; }

        IEnumerator InitAsync();

        /// <summary>
        /// Shows the platform's gamepad keyboard; onSubmitted gets the text typed.
        /// </summary>
        void ShowGamepadTextInput(string text, bool isPassword, bool isMultiLine, string description, uint maxLength,
            Action<string> onSubmitted);

        void HideGamepadTextInput();
    }
}
