/*
 * Holds a pivot transform and a needInsideFacility flag for a furniture piece; at init an
 * unassigned pivot falls back to the component's own transform.
 */
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class ConnectednessPivotBehaviour : FurnitureBehaviour
    {

        [Tooltip("没配就是自己")]
        public Transform pivot;
        public bool needInsideFacility = false;

        protected override void OnInit()
        {
            base.OnInit();
            if (!pivot)
            {
                pivot = transform;
            }
        }
    }
}
