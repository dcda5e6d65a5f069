/*
 * Binds a tab header to a CommonPagePanelPage. SetData stores the page and copies its localized
 * name and icon onto whichever label and image references are assigned. Awake routes a Button
 * click, or the Toggle switching on, to the page's OnClickPage. A click that comes before SetData
 * has run does nothing, because both handlers first check for a stored page.
 */
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;

namespace Zennerix.CommonUI
{
    public class PanelTag : CommoUI
    {
        public Button button;
        public Toggle toggle;

        // button 上的文本
        public Text tagName;

        public TMPro.TextMeshProUGUI tagNameT;

        // button 上的图标
        public Image icon;

        // 父Panel
        public CommonPagePanelPage parentPanelV2;

        //生成子面板的transform
        public Transform SubTabRoot;

        private void Awake()
        {
            if (button)
            {
                // Every button listener is removed, including any wired in the inspector, so
                // OnClickButton is the only handler that runs on click.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(OnClickButton);
            }

            if (toggle)
            {
                // Removing this one handler before adding it stops it from being registered twice
                // and leaves other toggle listeners in place.
                toggle.onValueChanged.RemoveListener(OnClickToggle);
                toggle.onValueChanged.AddListener(OnClickToggle);
            }
        }

        // 设置自身数据
        public void SetData(CommonPagePanelPage CurPage)
        {
            parentPanelV2 = CurPage;
            if (tagName != null)
            {
                tagName.text = Framework.I18nMgr.GetText(CurPage.PageName);
            }

            if (tagNameT != null)
            {
                // Outside play mode the raw PageName is shown instead of going through the
                // localization manager.
                if (Application.isPlaying)
                    tagNameT.text = Framework.I18nMgr.GetText(CurPage.PageName);
                else
                    tagNameT.text = CurPage.PageName;
            }

            if (icon != null)
            {
                icon.sprite = CurPage.Icon;
            }
        }

        public void OnClickButton()
        {
            if(parentPanelV2 != null)
            {
                parentPanelV2.OnClickPage();
            }
        }

        public void OnClickToggle(bool isOn)
        {
            // A toggle turning off, for example when a toggle group deselects the previous tab,
            // must not open its page.
            if (!isOn)
                return;

            if (parentPanelV2 != null)
            {
                parentPanelV2.OnClickPage();
            }
        }
    }
}
