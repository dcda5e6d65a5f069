/*
 * Supplies the tips component for a focus element. GetTipsable returns the I_Tipsable on the
 * assigned object, or null when hiding is on or no object is assigned.
 */
using UnityEngine;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.FocusNs
{
    public class FocusElementTipsProvider : MonoBehaviour, ITipsableProvider
    {
        [SerializeField]
        private bool hideTipsable;
        [SerializeField]
        private GameObject tipsableGo;
        public GameObject TipsableGo
        {
            get => tipsableGo;
            set => tipsableGo = value;
        }

        public bool HideTipsable
        {
            get => hideTipsable;
            set => hideTipsable = value;
        }

        public bool BreakOtherComponents => true;

        public I_Tipsable GetTipsable()
        {
            if (hideTipsable)
            {
                return null;
            }

            if (tipsableGo)
            {
                // Also null when the assigned object carries no I_Tipsable component.
                return tipsableGo.GetComponent<I_Tipsable>();
            }

            return null;
        }
    }
}
