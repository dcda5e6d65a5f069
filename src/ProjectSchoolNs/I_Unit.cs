/*
 * Followable, destroyable and fireable unit with hit points; HP and MaxHP are both settable, so
 * implementers must keep HP within MaxHP.
 */
using ProjectSchoolNs.DisasterNs.FireNs;

namespace ProjectSchoolNs
{
    public interface I_Unit : I_FollowableTarget, IDestroyable, I_Fireable
    {
        /// <summary>
        /// 当前血量
        /// </summary>
        float HP { get; set; }

        /// <summary>
        /// 最大血量
        /// </summary>
        float MaxHP { get; set; }
    }
}
