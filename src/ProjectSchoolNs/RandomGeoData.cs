/*
 * On Init, picks one geometry selection from OffsetProbility through
 * ProbabilityTool.ProbabilityRandomGetElement and sets it as the item's geometry override.
 */
using ProjectSchoolNs.GPUInstanceNs;
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    public class RandomGeoData : GameItemBehaviour
    {
        public List<(float, GEOPartSelecter)> OffsetProbility;

        public override void Init(ProjectSchoolNs.GameItemInstance item)
        {
            base.Init(item);

            var geo = ProbabilityTool.ProbabilityRandomGetElement<GEOPartSelecter>(OffsetProbility);
            item.geoOverwride = new GEOPartSelecterV2(geo);
        }
    }

}
