/*
 * Registers its inspector-set tips with the bottom tips panel while enabled and unregisters on
 * disable, so the most recently enabled provider's tips are displayed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FunctionTipsProvider : MonoBehaviour, IFunctionTipsProvider
    {
        [I18nText, SerializeField] private List<FunctionTips> functionTipsList = new List<FunctionTips>();

        private void OnEnable()
        {
            // An empty list never registers. This relies on BottomFunctionTipsPanel.Instance
            // already being set when this runs.
            if (functionTipsList.Count > 0)
                BottomFunctionTipsPanel.Instance.RegisterFunctionTips(this);
        }

        private void OnDisable()
        {
            if (functionTipsList.Count > 0)
                BottomFunctionTipsPanel.Instance.UnregisterFunctionTips(this);
        }

        public void GetFunctions(List<IFunctionTips> functionTipsList)
        {
            // Appends to the caller's list without clearing it.
            functionTipsList.AddRange(this.functionTipsList);
        }
    }
}
