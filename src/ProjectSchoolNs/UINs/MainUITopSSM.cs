/*
 * Stack state machine component holding references to the main top UI panel and the four
 * build-mode panels, so other code can push them as states.
 */
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class MainUITopSSM : StackStateMachineComponent
    {
        public UIPanelBase TopMainState;
        public UI_BuildMode_BuildingModePanel BuildingEditePad;
        public UI_BuildMode_OrganizationModePanel OrganizationModePanel;
        public UI_BuildMode_HollowPanel HollowBuildPanel;
        public UI_BuildMode_BridgePanel BridgeBuildPanel;
    }
}
