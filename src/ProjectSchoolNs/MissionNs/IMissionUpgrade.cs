/*
 * Single-method contract, Upgrade, for missions.
 */
namespace ProjectSchoolNs.MissionNs
{
    public interface IMissionUpgrade
    {
        /// <summary>
        /// 升级任务
        /// </summary>
        void Upgrade();
    }
}
