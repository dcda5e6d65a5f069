/*
 * Compile-time feature switches. Because they are const, their values are inlined into every
 * caller, so changing one requires rebuilding all code that reads it, and branches guarded by
 * false values are fixed as unreachable.
 */
using Zennerix.MissionSystem;
using MissionSystem;
using UnityEngine;

namespace ProjectSchoolNs
{
    public static class GameConst
    {
        /// <summary>
        /// Off, so any code that branches on IsDebug takes its non-debug path.
        /// </summary>
        public const bool IsDebug = false;

        /// <summary>
        /// cmd命令行
        /// </summary>
        public const bool Cmd = false;

        /// <summary>
        /// 预览模式
        /// </summary>
        public const bool Preview = false;

        public const bool AntiAddict = false;

        public const bool UseLanguageFallback = false;

        public const bool GreenGame = true;

        public const bool Analytics = true;

        public const bool LiveInteraction = true;

        /// <summary>
        /// Each live platform switch is on, as is LiveInteraction above.
        /// </summary>
        public const bool BiliLive = true;

        public const bool DouyuLive = true;

        public const bool TwitchLive = true;

        public const bool AcFunLive = true;

        public const bool EnableChannel = true;

        public const bool SteamVer = true;

        /// <summary>
        /// Both play test switches are off.
        /// </summary>
        public const bool PlayTest = false;

        public const bool PlayTest1 = false;
        
        public const bool Mod = true;
        
        public const bool Gamepad = true;
    }
}
