/*
 * Fills one row of the bid list from an AucitionRank: the bidder's name and icon, the rank with a
 * medal icon for the first three places, and the bid price, with a waiver label in place of the
 * price. The player's own row uses the school badge and key colours and shows no content name.
 * Rival rows hide the badge background, clear materials and show the content that rival would
 * build.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class AucitionRankElement : DataUIWidgetBase<AucitionRank>
    {
        private static readonly int Color0 = Shader.PropertyToID("_Color0");
        private static readonly int Color1 = Shader.PropertyToID("_Color1");
        
        [FormerlySerializedAs("schoolName")] [SerializeField] TextMeshProUGUI forceName;
        [SerializeField] TextMeshProUGUI contentName;
        [SerializeField] Image rankIcon;
        [SerializeField] TextMeshProUGUI rankText;
        [SerializeField] Image bgIcon;
        [SerializeField] Image icon;

        [SerializeField] Image typeIcon;
        [SerializeField] Image countImage;
        [SerializeField] Image bgImage;
        [SerializeField] TextMeshProUGUI typeValue;

        public TweenPlayer tween;

        protected override void RefreshUI(AucitionRank data)
        {
            // A null row leaves every field as it was.
            if (data == null)
            {
                return;
            }

            forceName.text = data.element.owner.GetforceName;
            rankText.text = data.rank.ToString();
            // Set for every row; for the player's row the icon is then configured again from the
            // school badge.
            icon.sprite = data.element.owner.ForceIcon;
            // Ranks 1 to 3 get an icon whose sprite index is rank-1.
            if (data.rank <= 3)
            {
                rankIcon.gameObject.SetActive(true);
                rankIcon.sprite = SpriteTable.GetSprite(string.Format("I_rank_middle_0{0}", data.rank - 1));
                rankText.color = Color.white;
            }
            else
            {
                rankIcon.gameObject.SetActive(false);
                // Ranks from 4 on lose the medal icon and get the disabled text colour.
                rankText.color = ColorPlatteUtil.GlobalTable.Disable;
            }

            //我们学校
            if (data.isCurrent)
            {
                countImage.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                bgImage.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;

                Module<SchoolModule>.Instance.SchoolBadgeData.Bg.ConfigUIImage(bgIcon);
                Module<SchoolModule>.Instance.SchoolBadgeData.Icon.ConfigUIImage(icon);
                contentName.text = "";
            }
            else //其他学校
            {
                countImage.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
                bgImage.color = new Color32(248, 234, 219, 255);
                bgIcon.gameObject.SetActive(false);
                bgIcon.material = null;

                icon.material = null;
                icon.sprite = data.element.owner.ForceIcon;
                // When a rival has no content, contentName keeps whatever text it already had.
                if (data.element != null && data.element.content != null)
                {
                    contentName.text = data.element.content.contentName.GetText();
                }
            }

            typeIcon.sprite = SpriteTable.GetSprite("I_icon_reminderMoney_00");
            typeValue.text = FrameworkNs.Framework.I18nMgr.GetFormartText("AskingPrice", "{0}￥", data.price.ToString());
            // The waiver text replaces the formatted price and is coloured as bad; the price
            // text's colour is set only here.
            if (data.isWaiver)
            {
                typeValue.text = FrameworkNs.Framework.I18nMgr.GetText("弃权","弃权");
                typeValue.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
    }
}
