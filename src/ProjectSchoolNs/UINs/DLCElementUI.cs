/*
 * Renders one DLC entry in a grid: icon, name, and either a buy button or an owned label depending
 * on whether the DLC manager reports it as owned. Both the buy button and the card's base button
 * open the store page, and hovering shows a DLCTips tooltip built from the same data.
 */
using FrameworkNs;
using ProjectSchoolNs.DLCNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class DLCElementUI : DataUIWidgetBase<DLCPathConfig>
    {
        [SerializeField] private Image iconImage;
        [SerializeField] private TextMeshProUGUI dlcName;
        [SerializeField] private TextMeshProUGUI alreadyBuy;
        [SerializeField] private GameObject saleMark;
        [SerializeField] private TextMeshProUGUI saleText;
        [SerializeField] private Button buyDlc;
        [SerializeField] private Button baseButton;

        protected override bool Tipsable => true;

        protected override GameObject GetTipsData()
        {
            // The tooltip is created on the middle UI layer and filled with this widget's current
            // Data.
            var fileElementUITips = Zennerix.ObjectTable.GetUIDataInstanceComponment<DLCTips>("", UILayer.MiddleUI);
            fileElementUITips.SetData(Data);
            return fileElementUITips.gameObject;
        }

        private void Awake()
        {
            buyDlc.onClick.AddListener(openSteamShopPage);
            alreadyBuy.text = Framework.I18nMgr.GetText("已拥有");
            baseButton.onClick.AddListener(OnClickBaseButton);
        }

        private void OnClickBaseButton()
        {
            // Runs the same as the buy button, including when the DLC is already owned.
            openSteamShopPage();
        }


        private void openSteamShopPage()
        {
            // The overlay is opened only when the current distribution channel is named "Steam";
            // for every other channel name the switch takes no action.
            switch (Framework.DistributeChannel.Current.Description.Name)
            {
                case "Steam":

                    foreach (var chaneel in Data.chaneel)
                    {
                        // Every entry of the DLC's channel list whose name matches the current
                        // channel opens the overlay with that entry's id as the app id, in
                        // add-to-cart mode.
                        if (chaneel.channelName == Framework.DistributeChannel.Current.Description.Name)
                        {
                            Steamworks.AppId_t appId_T = new Steamworks.AppId_t() { m_AppId = (uint)chaneel.id };
                            Steamworks.SteamFriends.ActivateGameOverlayToStore(appId_T, Steamworks.EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCartAndShow);
                        }
                    }

                    break;

                case "Switch":
                    break;
                case "Xbox":
                case "PlayStation4":
                    break;
                case "PlayStation5":
                    break;

                case "Epic":
                    break;

                default:
                    break;
            }
        }

        protected override void RefreshUI(DLCPathConfig data)
        {
            iconImage.sprite = data.DLCIconBig;
            dlcName.text = data.DLCName.GetText();
            // Buy button and owned label are opposites, both decided by the same ownership check.
            buyDlc.gameObject.SetActive(!Singleton<DLCManager>.Instance.IsHaveDlc(data.id));
            alreadyBuy.gameObject.SetActive(Singleton<DLCManager>.Instance.IsHaveDlc(data.id));
            saleMark.gameObject.SetActive(false);
            saleText.text = "0%off";
        }
    }
}
