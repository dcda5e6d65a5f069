/*
 * Right-side stack state machine exposing the info window and object inspector.
 */
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class MainUIRightSSM : StackStateMachineComponent
    {
        public InfoUIPanel InfoWindow;
        public ObjectInspectorPanel ObjectInspectorPanel;
    }
}
