/*
 * Holds this object's RectTransform, taken in Awake, and two public screen-percentage values set
 * in the Inspector.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class PanelWidthController : MonoBehaviour
    {
        RectTransform rect;

        private void Awake()
        {
            rect = transform.GetComponent<RectTransform>();
        }

        void Update()
        {
            
        }

        public float ScreenMaxpersent;
        public float ScreenMinpersent;
    }
}
