/*
 * Inspector widget that holds an auction. On click it fetches the auction panel, hands it that
 * auction and opens it, so SetData must run before any click.
 */
using Zennerix;
using ProjectSchoolNs.OutsideBlock;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class AucitionBlockWidgetUI : MonoBehaviour
    {
        public Button OpenAuctionPanelBtn;
        public Aucition aucition;

        public void SetData(Aucition aucition)
        {
            this.aucition = aucition;
            OpenAuctionPanelBtn.onClick.AddListener(OpenAuctionPanel);
        }

        void OpenAuctionPanel()
        {
            var panel = ObjectTable.GetUIDataInstanceComponment<AucitionPanel>("AucitionPanel", UILayer.MiddleUI);
            panel.SetData(aucition);
            panel.OpenPanel();
        }
    }
}
