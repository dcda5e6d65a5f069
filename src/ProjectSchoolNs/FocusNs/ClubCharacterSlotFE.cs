/*
 * Focusable element for one club plan slot, exposing the ClubStrategyPointWidget it represents.
 */
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ClubNs;

namespace ProjectSchoolNs.FocusNs
{
    using InputNs;
    using InputNs.ActionBindNs;

    public class ClubCharacterSlotFE : FocusElement
    {
        public ClubStrategyPointWidget ClubStrategyPointWidget;
    }
}
