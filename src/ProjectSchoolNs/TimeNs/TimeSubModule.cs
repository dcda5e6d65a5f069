using FrameworkNs;
using Fenbemex;

namespace ProjectSchoolNs.TimeNs
{
    /// <summary>
    ///     局内时间系统子模块
    /// </summary>
    public class TimeSubModule : SubModule<TimeModule>
    {
        /// <summary>
        ///     通过TimeModule的Update调用
        /// </summary>
        public virtual void Update(GameDateTime gameDateTime)
        {
        }
    }
}
