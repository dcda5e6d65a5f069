/*
 * Inspector for a Shop force that shows its price offset and opens the shop panel from a button.
 */
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ShopInspector : OtherForceInspector
    {
        public Shop shop => (Shop)force;

        public Button OpenShopPanelBtn;
        public TextMeshProUGUI priceOffset;
        public override void SetData(OtherForces force)
        {
            base.SetData(force);
            // Clearing first stops repeated SetData calls from stacking listeners.
            OpenShopPanelBtn.onClick.RemoveAllListeners();
            OpenShopPanelBtn.onClick.AddListener(OpenShopPanel);
            // Shows the coefficient as a signed percentage: 1.15 gives "15.00%" and 0.9 gives
            // "-10.00%".
            priceOffset.text = ((shop.GetPriceCoefficient() - 1) * 100f).ToString("0.00") + "%";
        }

        void OpenShopPanel()
        {
            var panel = Zennerix.ObjectTable.GetUIDataInstanceComponment<ShopPanel>("ShopPanel", UILayer.TopUI);
            panel.SetData(shop);
            UI_Main.Instance.PushState(panel);
        }
    }
}
