/*
 * Fills the loans list each time the panel is enabled, with one LoansBlock per plan from the loans
 * module, ordered by plan key.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.LoansNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class LoansUI : MonoBehaviour
    {
        [SerializeField] private RectTransform root;

        private SimpleElementContainer<LoansBlock> loansBlocks;
        private void OnEnable()
        {
            RefreshUI();
        }

        private void RefreshUI()
        {
            if (loansBlocks == null)
            {
                // The container is built once, on first enable, from the "LoansBlock" UI entry
                // under root.
                loansBlocks = new(Zennerix.ObjectTable.GetUIData<LoansBlock>("LoansBlock"), root);
            }

            using var scope = loansBlocks.InitVisibleElementByScope();

            foreach (var (_, loansPlanInfo) in Module<LoansModule>.Instance.LoansPlanInfos.OrderBy(t => t.Key))
            {

                var t = scope.TakeOne();
                t.SetData(loansPlanInfo);
            }
        }

    }
}
