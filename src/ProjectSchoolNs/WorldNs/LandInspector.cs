/*
 * Shows a land plot's name, cell count and price and lets the player buy it. First a confirmation
 * box appears, then a congratulations box. SetData stores the plot and the map land submodule,
 * then calls CheckState. CheckState and BuyLand both read those fields, so SetData must run first.
 * CheckState enables the buy button only for a plot the player does not hold and that
 * CheckLandCanBuy accepts. Otherwise it lists the reasons in the warning text.
 */
using System.Collections.Generic;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;
using FrameworkNs;

namespace ProjectSchoolNs.WorldNs
{
    public class LandInspector : UIPanelBase
    {
        public TextMeshProUGUI LandName;
        public TextMeshProUGUI Size;
        public TextMeshProUGUI price;
        public TextMeshProUGUI warningtext;
        public GameObject warning;
        public Button buyBtn;

        private LandInstance instance;
        private MapLandSubModule module;

        void Awake()
        {
            // Wired once in Awake; SetData only changes which plot the button acts on.
            buyBtn.onClick.AddListener(BuyLand);
        }

        public void SetData(LandInstance instance)
        {
            this.instance = instance;
            module = Module<MapModule>.Instance.MaplandSubModule;
            // The cell count is the number of entries in the plot's Occupy collection.
            Size.text = I18nMgr.GetFormartText("格数", "{0}格", instance.Occupy.Count);
            LandName.text = I18nMgr.GetText(instance.name);
            price.text = "￥" + instance.totalPrice;
            // 判断地块是否可购买
            CheckState();
        }

        void CheckState()
        {
            // The button starts disabled. For a plot the player already holds, neither the button
            // nor the warning is changed after this line.
            buyBtn.interactable = false;
            if (!module.PlayerHoldLands.Contains(instance.index)) // 仅显示未购买地块的警告UI
            {
                if (module.CheckLandCanBuy(instance.index, out HashSet<string> reasons))
                {
                    buyBtn.interactable = true;
                    warning.SetActive(false);
                }
                else
                {
                    warning.SetActive(true);
                    string reason = "";
                    // The reasons come from a HashSet, so each distinct reason appears once, in no
                    // set order. Each one is followed by a newline, including the last.
                    foreach (var str in reasons)
                    {
                        reason += str;
                        reason += System.Environment.NewLine;
                    }

                    warningtext.text = reason;
                }
            }
        }

        void BuyLand()
        {
            var buttonList = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfigPositive(I18nMgr.GetText("购买"), () =>
                {
                    // The purchase runs first, then CheckState refreshes the button and warning.
                    // The map icon is redrawn before the congratulations box opens.
                    Module<MapModule>.Instance.MaplandSubModule.BuyLand(instance.index, true);
                    CheckState();
                    instance.RefreshIconDisplay();
                    ShowLandBuyBox();
                }),
                CommonButton.NewConfig(I18nMgr.GetText("再等等"))
            };

            string title = I18nMgr.GetText("购买地块");
            string content = I18nMgr.GetFormartText("买地询问描述", "确定花费<color=#248C00>￥{0}</color>购买该地块吗？", instance.totalPrice);
            CommonMessageBox.NewBox(title, content, (Sprite)null, buttonList, false, null, "CommonMessageBox");
        }
        
        void ShowLandBuyBox()
        {
            var buttonList = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfigPositive(null),
            };

            string title = I18nMgr.GetText("地块已购买");
            // The plot's total price is passed as a format argument for the localized message.
            string content = I18nMgr.GetFormartText("恭喜你获得了新的土地！", "恭喜你获得了新的土地！", instance.totalPrice);
            CommonMessageBox.NewBox(title, content, SpriteTable.GetSprite("character_secretary_laugh"), buttonList, false, null, "CommonMessageBox2");
        }
    }
}
