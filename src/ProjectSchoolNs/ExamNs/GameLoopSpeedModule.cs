/*
 * Turns the game-start loop speed into a loop length of 1, 2 or 4 and a reward factor equal to its
 * reciprocal. It combines the current month with that length to give a fractional level. The
 * config asset is fetched in OnLoad, so Config is only usable after loading.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 游戏循环速度模块
    /// </summary>
    public class GameLoopSpeedModule:Module<GameLoopSpeedModule>
    {
        /// <summary>
        /// Position within the current loop, from 0 to LoopWeek minus 1; e.g. Month 6 at slow speed
        /// gives 6 % 4 = 2.
        /// </summary>
        public int subLevel => Module<TimeModule>.Instance.Month % LoopWeek;
        
        public GameLoopSpeedModuleConfig Config;
        protected override void OnLoad()
        {
            base.OnLoad();

            Config = GetConfig<GameLoopSpeedModuleConfig>();
        }

        /// <summary>
        /// Any speed not listed falls back to 1, the same as fast.
        /// </summary>
        public int LoopWeek
        {
            get
            {
                switch (Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed)
                {
                    case GameLoopSpeed.fast:
                        return 1;
                    case GameLoopSpeed.Normal:
                        return 2;
                    case GameLoopSpeed.slow:
                        return 4;
                }

                return 1;
            }
        }

        /// <summary>
        /// 考试奖励总量系数
        /// </summary>

        public float RewardFactor
        {
            // Reciprocal of LoopWeek for each known speed; any speed not listed gives 1.
            get
            {
                switch (Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed)
                {
                    case GameLoopSpeed.fast:
                        return 1;
                    case GameLoopSpeed.Normal:
                        return 0.50f;
                    case GameLoopSpeed.slow:
                        return 0.25f;
                }

                return 1;
            }
        }



        /// <summary>
        /// 获取下一个平滑学期插值
        /// </summary>
        public float GetNextSmoothLevel(int level)
        {
            // The float cast keeps the fraction; e.g. level 3 at Normal speed (LoopWeek 2) in
            // month 5 gives subLevel 1, so 2 + 2/2 = 3.0, while month 4 gives 2 + 1/2 = 2.5.
            return (level-1) + (subLevel + 1) / (float)LoopWeek;
        }
    }
}
