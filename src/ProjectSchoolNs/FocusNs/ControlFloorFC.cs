/*
 * Moves the map module's current floor up or down by one for each navigate trigger, then shows the
 * floor tips; for example, a positive event on floor 2 requests floor 3.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.FocusNs
{
    using UINs;
    using WorldNs;

    [UnityEngine.AddComponentMenu("FC/ControlFloorFC")]
    public class ControlFloorFC : FocusController
    {
        [UnityEngine.SerializeField] KeyConfigRef<NavigateKeyConfig> floorControlKCR;

        IActionBindHandle<NavigateAB> floorControlABH;

        protected override void OnInitController()
        {
            floorControlABH = this.ReqActionBind<NavigateAB>(true);
            floorControlABH.ActionBind.Init(floorControlKCR);
            floorControlABH.ActionBind.SetCallback(OnTriggerFloorControl);
        }

        void OnTriggerFloorControl(NavigateEventArgs eventargs)
        {
            FloorViewSubModule floorViewSubModule = Module<MapModule>.Instance.FloorViewSubModule;
            // Positive events add 1 and all others subtract 1; any bounds on the floor number are
            // left to SetCurrentFloor.
            floorViewSubModule.SetCurrentFloor(floorViewSubModule.CurrentFloor + (eventargs.IsPositive ? 1 : -1), false);
            floorViewSubModule.ShowFloorTips();
        }
    }
}
