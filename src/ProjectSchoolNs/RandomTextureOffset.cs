/*
 * On Init, picks one int from OffsetProbility through ProbabilityTool and writes it to the item's
 * OverwrideTextureOffset.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    public class RandomTextureOffset : GameItemBehaviour
    {
        public List<(float,int)> OffsetProbility;

        public override void Init(ProjectSchoolNs.GameItemInstance item)
        {
            base.Init(item);

            item.OverwrideTextureOffset = ProbabilityTool.ProbabilityRandomGetElement<int>(OffsetProbility);
        }
    }

}
