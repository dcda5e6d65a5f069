/*
 * Unity asset of per-speed multipliers for exam rewards, shop cost, research, student fees,
 * teacher salary, maintenance and cultivation time. Each multiplier is a LoopSpeedValueConfig
 * holding one value per loop speed. It picks a value either for a given speed or for the speed
 * chosen at game start.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 游戏循环速度模块配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/GameLoopSpeedModuleConfig",
        fileName = "GameLoopSpeedModuleConfig", order = 0)]
    public class GameLoopSpeedModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// Created with no arguments, so all three speeds start at the default of
        /// CurrencyPacketFloat until set in the asset, unlike the float multipliers below, which
        /// start at 1.
        /// </summary>
        [Label("考试奖励系数"), Tooltip(
             "（/4后修正）")]

             public LoopSpeedValueConfig<CurrencyPacketFloat> ExamRewardMul
             = new LoopSpeedValueConfig<CurrencyPacketFloat>();
        /// <summary>
        /// 商店价值系数
        /// </summary>
        [Label("商店价值系数")]
        public LoopSpeedValueConfig<float> ShopCostMul
            = new LoopSpeedValueConfig<float>(1,1,1);
        
        /// <summary>
        /// 研究容量系数
        /// </summary>
        [Label("研究容量系数")]
        public LoopSpeedValueConfig<float> ResearchReguireMul
            = new LoopSpeedValueConfig<float>(1,1,1);
        
        /// <summary>
        /// 学生学费系数
        /// </summary>
        [Label("学生学费系数")]
        public LoopSpeedValueConfig<float> StudentFeeMul
            = new LoopSpeedValueConfig<float>(1, 1, 1);
        /// <summary>
        /// 教师薪水系数
        /// </summary>
        [Label("教师薪水系数")]
        public LoopSpeedValueConfig<float> TeacherSalaryMul
            = new LoopSpeedValueConfig<float>(1,1,1);
        /// <summary>
        /// 维护费系数
        /// </summary>
        [Label("维护费系数")]
        public LoopSpeedValueConfig<float> maintenanceCostMul
            = new LoopSpeedValueConfig<float>(1,1,1);
        /// <summary>
        /// 进修时间系数
        /// </summary>
        [Label("进修时间系数")]
        public LoopSpeedValueConfig<float> cultivationSpeedMul
            = new LoopSpeedValueConfig<float>(1,1,1);
        

        
    }

    
    /// <summary>
    /// Serializable so Unity can show and save the three per-speed values as fields of the owning
    /// asset.
    /// </summary>
    [System.Serializable]
    public class LoopSpeedValueConfig<T>
    {
        [Label("快速")] public T Fast;
        [Label("一般")] public T Normal;
        [Label("缓慢")] public T slow;

        /// <summary>
        /// Parameter names match the fields, so this. is needed to assign the fields rather than
        /// the parameters.
        /// </summary>
        public LoopSpeedValueConfig(T Fast = default, T Normal = default, T slow = default)
        {
            this.Fast = Fast;
            this.Normal = Normal;
            this.slow = slow;
        }

        /// <summary>
        /// Any speed outside the three cases returns the Fast value.
        /// </summary>
        public T GetConfig(GameLoopSpeed speed)
        {
            switch (speed)
            {
                case GameLoopSpeed.fast:
                    return Fast;
                case GameLoopSpeed.Normal:
                    return Normal;
                case GameLoopSpeed.slow:
                    return slow;
            }

            return Fast;
        }

        /// <summary>
        /// Reads the speed from GameModeModule's game start parameter on every call, so it needs
        /// that module loaded and always follows the current game's setting; falls back to Fast
        /// like the overload above.
        /// </summary>
        public T GetConfig()
        {
            switch (Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed)
            {
                case GameLoopSpeed.fast:
                    return Fast;
                case GameLoopSpeed.Normal:
                    return Normal;
                case GameLoopSpeed.slow:
                    return slow;
            }

            return Fast;
        }
    }
}
