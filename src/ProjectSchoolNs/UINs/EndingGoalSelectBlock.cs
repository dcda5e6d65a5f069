/*
 * A goal block used for selection. It adds a toggle and otherwise keeps the base SetData behavior.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine.UI;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingGoalSelectBlock : EndingGoalBlockBase
    {
        public Toggle toggle;

        public override void SetData(EndingGoalRuntime runtime)
        {
            base.SetData(runtime);
        }
    }
}
