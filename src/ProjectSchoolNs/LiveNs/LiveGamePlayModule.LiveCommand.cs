/*
 * Wraps one configured command together with the parameter types parsed for its entry. It
 * dispatches on the config's runtime type to behaviour, join or dropped handling, and each handler
 * reaches back to the module singleton for lookups and user-list changes. TryDo returns false for
 * any other config type, and TryDoCommand applies the score change only after a true result.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SettingNs;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ProjectSchoolNs.LiveNs
{
    public partial class LiveGamePlayModule
    {
        private class LiveCommand
        {
            /// <summary>
            /// Never null: starts as an empty array and is replaced by SetParamTypes.
            /// </summary>
            public CommandParamType[] ParamTypes { [return: NotNull] get => paramTypes; }
            public CommandConfig CommandConfig => commandConfig;

            public bool IsPreviewScore => commandConfig.IsPreviewScore;
            public int ModifyScore => CommandConfig.ModifyScore;

            private CommandConfig commandConfig;
            private CommandParamType[] paramTypes = Array.Empty<CommandParamType>();

            public LiveCommand(CommandConfig commandConfig)
            {
                this.commandConfig = commandConfig;
            }

            /// <summary>
            /// Stores the array reference itself, so InitCommands can still fill it after this
            /// call.
            /// </summary>
            public void SetParamTypes(CommandParamType[] commandParamTypes)
            {
                paramTypes = commandParamTypes;
            }

            public bool TryDo(ILiveChat chat, LiveUser? liveUser, Span<string> paramters)
            {
                switch (commandConfig)
                {
                    case BehaviourCommand behaviourCommand:
                        return TryDoBehaviourCommand(chat, liveUser, paramters, behaviourCommand);
                    case JoinCommand joinCommand:
                        return TryDoJoinCommand(chat, liveUser, paramters, joinCommand);
                    case DroppedCommand droppedCommand:
                        return TryDoDroppedCommand(chat, liveUser, paramters, droppedCommand);
                    default:
                        break;
                }
                return false;
            }

            private bool TryDoBehaviourCommand(ILiveChat chat, LiveUser? liveUser, Span<string> paramters, BehaviourCommand behaviourCommand)
            {
                // A behaviour command without a behaviour does nothing and reports failure, so no
                // score is charged.
                if (behaviourCommand.behaviour == null)
                {
                    return false;
                }
                var memoryLinks = Module<LiveGamePlayModule>.Instance.ParseMemoryLinks(paramters, ParamTypes);
                // Every parameter must have produced a link; with two parameters and one unknown
                // name, one link is built and the command fails.
                if (ParamTypes.Length != (memoryLinks?.Count ?? 0))
                {
                    return false;
                }
                try
                {
                    // An exception while adding the behaviour is logged and the command still
                    // counts as done, so its score change is still applied.
                    liveUser.CharacterEntity.AddBehaviourGroupById(behaviourCommand.behaviour.Id, memoryLinks, staticDeadLine: -1, setPriority: 200);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
                return true;
            }

            private bool TryDoJoinCommand(ILiveChat chat, LiveUser? liveUser, Span<string> paramters, JoinCommand joinCommand)
            {
                // The chat author enters the wait list with the job type from the command;
                // AddUserToWait ignores a guid already waiting or playing.
                Module<LiveGamePlayModule>.Instance.AddUserToWait(chat.Guid, chat.UName, chat.UFace, joinCommand.type, chat.ColorHex);
                // With recruiting turned off, the user moves straight from the wait list into the
                // game.
                if (GameSettingManager.Instance.GameSettings.LiveSettings.NeedRecruit.RawValue == false)
                {
                    Module<LiveGamePlayModule>.Instance.AddUserToGame(chat.Guid);
                }
                return true;
            }

            private bool TryDoDroppedCommand(ILiveChat chat, LiveUser? liveUser, Span<string> paramters, DroppedCommand droppedCommand)
            {
                // Removes the sender from the game; RemoveLiveUser does nothing when the guid is
                // not in the game.
                Module<LiveGamePlayModule>.Instance.RemoveLiveUser(liveUser);
                return true;
            }
        }
    }
}
