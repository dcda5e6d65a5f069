/*
 * Tab title for one staff market: SetData sets the title text and icon from the market config and
 * passes the market on to the tab's StaffMarketPage. A null market is ignored, and exceptions are
 * logged rather than thrown.
 */
using FrameworkNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class StaffMarketTab : SimpleTabTitle
    {
        public int marketIndex = -1;

        public new StaffMarketPage page => TabPage as StaffMarketPage;
        
        public void SetData(StaffMarket market)
        {
            if (market == null)
            {
                return;
            }

            try
            {
                SetContent(market.config.nameI18n.GetText(), market.config.icon);
                page.SetData(market);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
