/*
 * Fills a DLC tip card from a DLCPathConfig with its icon, localized name and description, an
 * "owned" badge and a poster. SetData can be called again for a different DLC; every field is
 * overwritten, and the badge is hidden again when that DLC is not owned.
 */
using FrameworkNs;
using ProjectSchoolNs.DLCNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class DLCTips : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descText;
        public GameObject saleBlock;
        public TextMeshProUGUI sale;
        public Image post;


        public void SetData(DLCPathConfig config)
        {
            icon.sprite = config.DLCIconBig;
            nameText.text = config.DLCName.GetText();
            descText.text = config.DLCDesc.GetText();
            

            // The sale block is used here only as the owned badge; it is hidden for DLCs the
            // player does not have.
            if (Singleton<DLCManager>.Instance.IsHaveDlc(config.id))
            {
                saleBlock.SetActive(true);
                sale.text = Framework.I18nMgr.GetText("已拥有");
            }
            else
            {
                saleBlock.SetActive(false);
            }

            // The poster comes from a second config, loaded by path on every call, not from the
            // path config itself.
            DLCConfig dlc = Framework.AssetMgr.LoadAsset<DLCConfig>(config.configPath);
            post.sprite = dlc.DLCPost;
        }
    }
}
