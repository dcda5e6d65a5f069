/*
 * Opens the wiki on a given page from a mission graph and turns on the close buttons of its page
 * panels. When the wiki panel reports closing, it follows the OnWikiClose link and turns those
 * buttons off again.
 */
using Zennerix.CommonUI;
using ProjectSchoolNs;
using UnityEngine;
using UnityExtensions;

namespace Zennerix.MissionSystem
{
    public class OpenWikiNode : MissionActionNode
    {
        [Tooltip("填wiki的tag字符")]
        public string wikiPage;
        public MissionActionLink OnWikiClose;
        WikiPanel wikiPanel = null;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // A panel left from an earlier activation is closed first: popped if it is the current
            // UI state, otherwise closed directly.
            if(wikiPanel!=null)
            {
                if (UI_Main.Instance.currentState == wikiPanel)
                    UI_Main.Instance.PopState();
                else
                    wikiPanel.ClosePanel();
                    
                wikiPanel = null;
            }
            wikiPanel = UI_Main.Instance.wikiPanel;
            UI_Main.Instance.ShowWiki(wikiPage, false);
            this.SetCloseButtons(true);
            // Removing before adding keeps exactly one subscription even when this node is
            // activated again.
            wikiPanel.OnClose.RemoveListener(OnWikiPanelClose);
            wikiPanel.OnClose.AddListener(OnWikiPanelClose);
        }

        void OnWikiPanelClose()
        {
            TryActionConnectNode("OnWikiClose");
            wikiPanel.OnClose.RemoveListener(OnWikiPanelClose);
            this.SetCloseButtons(false);
        }

        private void SetCloseButtons(bool enable)
        {
            foreach (var item in UI_Main.Instance.wikiPanel.GetComponentsInChildren<CommonPagePanelV2>(true))
            {
                item.ShowClosebutton = enable;
                if (item.Closebutton)
                {
                    if (enable)
                        item.Closebutton.onClick.AddListener(UI_Main.Instance.wikiPanel.PopState);
                    else
                    {
                        // Disabling also hides the button object and detaches the PopState handler
                        // that was added when enabling.
                        item.Closebutton.gameObject.SetActive(false);
                        item.Closebutton.onClick.RemoveListener(UI_Main.Instance.wikiPanel.PopState);
                    }
                }
            }
        }
    }
}
