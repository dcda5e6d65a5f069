/*
 * Builds the investment list for one student source. It clears itemRoot, then adds one block for
 * each global invest item and then one for each item the source adds. Items whose currency type
 * has no positive preference are skipped. Popping the panel destroys it, so it is rebuilt on every
 * SetData.
 */
using System.Linq;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class StudentSourceDevelopPanel : UIPanelBase
    {
        public RectTransform itemRoot;
        public Button closeButton;

        private void Awake()
        {
            closeButton.onClick.AddListener(PopState);
        }

        public void SetData(StudentSourceInstance studentSource)
        {
            Helpers.DestroyAllChild(itemRoot);
            // Max throws on an empty sequence, so the preference must list at least one entry.
            // Example: preferences 0.2, 0.5 and 0.5 give a max of 0.5.
            var max = studentSource.investmentPreference.GetAllItems().Max(i => i.Item2);
            foreach (var item in StudentSourceGlobalConfig.instance.investItems)
            {
                GenBlock(studentSource, item, max);
            }

            // A null list means the source adds nothing beyond the global items.
            if (studentSource.AddedinvestItems != null)
            {
                foreach (var item in studentSource.AddedinvestItems)
                {
                    GenBlock(studentSource, item, max);
                }
            }
        }

        void GenBlock(StudentSourceInstance studentSource, StudentSourceInvestItem item, float maxFactor)
        {
            // A preference of zero or less hides the item completely.
            if (studentSource.investmentPreference.Get(item.Donatetype) <= 0)
                return;
            var inst = Zennerix.ObjectTable.GetUIDataInstanceComponment<StudentSourceDevelopBlock>("", UILayer.MiddleUI,
                itemRoot);
            bool recommond;
            // Gold is recommended against a fixed configured threshold rather than against the
            // highest preference.
            if (item.Donatetype == SchoolNs.CurrencyType.Gold)
            {
                recommond = studentSource.investmentPreference.Get(item.Donatetype) >=
                            StudentSourceGlobalConfig.instance.recommondMoneyThreshold;
            }
            else
            {
                // Exact float equality works here because maxFactor was taken from these same
                // values. Ties all count, so in the 0.2, 0.5, 0.5 example both 0.5 types are
                // recommended.
                recommond = studentSource.investmentPreference.Get(item.Donatetype) == maxFactor;
            }

            inst.SetData(studentSource, item, recommond);
        }

        public override void OnPop()
        {
            base.OnPop();
            Helpers.DestroySelf(gameObject);
        }
    }
}
