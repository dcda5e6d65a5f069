/*
 * Turns chat messages into game commands. InitCommands reads the module config once. For each
 * command text entry, the first token of the localized text becomes the lowercase lookup word, and
 * each key token after the first is mapped through the configured parse strings to a parameter
 * type. Join commands go into their own dictionary, apart from all others. TryDoCommand matches an
 * incoming message against one of those dictionaries, checks the argument count and the score
 * cost, runs the command and applies its score change. ParseMemoryLinks turns character-name
 * arguments into memory links for behaviour commands.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Unity.Collections;
using UnityEngine;
using static FrameworkNs.UtilitiesNs.MonoProxyUtil;
using Application = UnityEngine.Application;
using Button = UnityEngine.UI.Button;
using Random = UnityEngine.Random;

namespace ProjectSchoolNs.LiveNs
{
    public partial class LiveGamePlayModule
    {
        private void InitCommands()
        {
            // Both tables are rebuilt from scratch, so a repeated call keeps no entries from an
            // earlier config.
            joinCommandDict.Clear();
            commandDict.Clear();
            // Maps each configured parse string to its parameter type; a later entry with the same
            // string overwrites an earlier one.
            Dictionary<string, CommandParamType> parsePartToCommandParamType = new Dictionary<string, CommandParamType>();
            foreach (var item in config.CommandParamParseParts)
            {
                parsePartToCommandParamType[item.ParseString] = item.Type;
            }
            foreach (var commandConfig in config.CommandConfigs)
            {
                foreach (var item in commandConfig.commandText)
                {
                    // Only key tokens after the first are used, as parameter placeholders; a key
                    // of three tokens gives two parameter slots.
                    string[] keys = item.Key.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] userCommands = item.GetText().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Entries with an empty key or empty text are skipped, so keys.Length - 1
                    // below is never negative.
                    if (keys.Length == 0 || userCommands.Length == 0)
                    {
                        continue;
                    }
                    LiveCommand liveCommand = new LiveCommand(commandConfig);
                    // Lowercased because TryDoCommand also lowercases the message, which makes
                    // matching case-insensitive.
                    string userCommand = userCommands[0].ToLower();
                    // The array is handed to the command before it is filled; the loop below
                    // writes into the same instance. A placeholder not found among the parse
                    // strings stays at the enum's default value.
                    CommandParamType[] commandParamTypes = new CommandParamType[keys.Length - 1];
                    liveCommand.SetParamTypes(commandParamTypes);
                    for (int i = 1; i < keys.Length; i++)
                    {
                        if (parsePartToCommandParamType.TryGetValue(keys[i], out var paramType))
                        {
                            commandParamTypes[i - 1] = paramType;
                        }
                    }
                    // Join commands are kept apart so that only senders not yet in the game are
                    // matched against them, through TryJoinLiveUser.
                    if (commandConfig is JoinCommand joinCommand)
                    {
                        // A later entry with the same lowercase word replaces the earlier one.
                        joinCommandDict[userCommand] = liveCommand;
                    }
                    else
                    {
                        commandDict[userCommand] = liveCommand;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when a command matched and ran. notEnoughScore is set only when the
        /// command matched with the right argument count but costs more than the user's current
        /// score.
        /// </summary>
        private bool TryDoCommand(ILiveChat chat, LiveUser? liveUser, Dictionary<string, LiveCommand> liveCommands, out bool notEnoughScore)
        {
            notEnoughScore = false;
            LiveCommand liveCommand;
            Span<string> paramters;
            string chatMessage = chat.Message;
            // A message containing a space is parsed as a command word plus arguments; any other
            // message must match a command that takes no arguments.
            if (chatMessage.Contains(' '))
            {
                string[] fullMessage = chatMessage.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fullMessage.Length == 0)
                {
                    return false;
                }
                string key = fullMessage[0].ToLower();
                if (!liveCommands.TryGetValue(key, out liveCommand))
                {
                    return false;
                }
                // A command with parameters needs exactly one token per parameter, and a
                // parameterless command never matches a spaced message: "word extra" fails even
                // when "word" exists.
                if (liveCommand.ParamTypes.Length == 0 || (fullMessage.Length - 1) != liveCommand.ParamTypes.Length)
                {
                    return false;
                }
                // The span skips the command word and views the remaining tokens of the same
                // array.
                paramters = fullMessage.AsSpan(1);
            }
            else
            {
                // default gives an empty span, matching the zero parameter count checked below.
                paramters = default;
                string key = chatMessage.ToLower();
                if (!liveCommands.TryGetValue(key, out liveCommand))
                {
                    return false;
                }
                if (liveCommand.ParamTypes.Length != 0)
                {
                    return false;
                }
            }
            // A negative ModifyScore is a cost; for example, a cost of -50 against a score of 30
            // fails here before the command runs.
            if (liveCommand.ModifyScore < 0)
            {
                // Negated before the cast so the comparison with the unsigned score stays
                // non-negative.
                ulong interegeModifyScore = (ulong)(-liveCommand.ModifyScore);
                if (liveUser.Score < interegeModifyScore)
                {
                    notEnoughScore = true;
                    return false;
                }
            }
            // Score is charged only after TryDo succeeds, so a failed command costs nothing.
            if (!liveCommand.TryDo(chat, liveUser, paramters))
            {
                return false;
            }
            // Commands marked IsPreviewScore skip the score change here.
            if (liveCommand.IsPreviewScore == false && liveCommand.ModifyScore != 0)
            {
                // AddScore is told not to mark anything itself; the notify call and
                // DirtyScoreChange below flag engagement, score and rank for the next OnUpdate.
                AddScore(liveUser.Guid, liveCommand.ModifyScore, false);
                liveUser.NotifyScoreChanged();
                DirtyScoreChange();
            }
            return true;
        }

        /// <summary>
        /// Builds one memory link per Character argument that names the president or an in-game
        /// user. Any other argument adds nothing, so the caller compares the list size with the
        /// parameter count to detect an unresolved name. paramTypes must be at least as long as
        /// parameters.
        /// </summary>
        private List<CharacterBehaviour.MemoryLink>? ParseMemoryLinks(Span<string> parameters, CommandParamType[] paramTypes)
        {
            List<CharacterBehaviour.MemoryLink> memoryLinks = new List<CharacterBehaviour.MemoryLink>();
            for (int i = 0; i < parameters.Length; i++)
            {
                string value = parameters[i];
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }
                switch (paramTypes[i])
                {
                    case CommandParamType.Character:
                        {
                            // This one fixed name resolves to the president from PresidentModule
                            // rather than to a live user.
                            if (value == "校长")
                            {
                                memoryLinks.Add(new CharacterBehaviour.MemoryLink(Module<PresidentModule>.Instance.President, "targetCharacter"));
                                continue;
                            }
                            else
                            {
                                // Names resolve through userNameList, which only holds users
                                // already added to the game.
                                if (TryGetLiveUserByName(value, out var user))
                                {
                                    memoryLinks.Add(new CharacterBehaviour.MemoryLink(user.CharacterEntity, "targetCharacter"));
                                    continue;
                                }
                            }
                        }
                        break;
                }
            }
            return memoryLinks;
        }

    }
}
