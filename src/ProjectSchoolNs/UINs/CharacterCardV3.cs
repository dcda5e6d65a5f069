/*
 * Fills a character card from a CharacterEntity: its icon, a sex-tinted image, its name and an
 * icon picked for its satisfaction level. Each UI reference is optional and skipped when not
 * assigned in the inspector.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CharacterCardV3 : DataUIWidgetBase<CharacterEntity>
    {
        [SerializeField]
        protected Image iconImg = null;
        [SerializeField]
        protected Image sexImg = null;
        [SerializeField]
        protected TMP_Text nameTxt = null;
        [SerializeField]
        protected Image satisfactionImg = null;

        /// <summary>
        /// A null entity returns before any field is touched, so the card keeps whatever the
        /// previous data showed.
        /// </summary>
        protected override void RefreshUI(CharacterEntity data)
        {
            if (data == null)
            {
                return;
            }

            if (iconImg)
            {
                iconImg.sprite = data.CharacterInfo.Icon;
            }
            if (sexImg)
            {
                sexImg.color = ColorPlatteUtil.GetSexColor(data.CharacterInfo.Sex);
            }
            if (nameTxt)
            {
                nameTxt.text = data.Name;
            }
            if (satisfactionImg)
            {
                satisfactionImg.sprite = SpriteTable.GetSatisfactionIcon(data.CharacterInfo.Satisfaction);
            }
        }

    }
}
