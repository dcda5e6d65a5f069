/*
 * Keeps a running RP total that is changed by signed amounts. Each change is logged with its
 * reason: ModifyRP(-5, "fire") logs "RP -5 (fire) -> total".
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 学校声望（RP）：招募、灾害等事件按原因增减
    /// </summary>
    public class RPModule : Module<RPModule>
    {
        public int RP { get; private set; }

        public void ModifyRP(int value, string reason)
        {
            RP += value;
            // The format "+0;-0;0" shows positive amounts with a plus sign, negative ones with a
            // minus sign and zero as 0.
            Debug.Log($"RP {value:+0;-0;0} ({reason}) -> {RP}");
        }
    }
}
