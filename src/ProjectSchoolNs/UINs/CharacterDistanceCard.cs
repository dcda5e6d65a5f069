/*
 * Fills a character card with name, job icon and status text. For characters in attendance, it
 * also shows their distance to a followed target, and the card's selectability and background tint
 * follow attendance. The two-argument SetData first runs the one-argument override, which sets the
 * name and the default status. It then adds the distance, or for absent characters a dash and a
 * replacement status text.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs.AssetNs;
using Zennerix.CharacterSystem;
using UnityEngine.UI;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.UINs
{
    public class CharacterDistanceCard : CharacterCardV2
    {
        public TMP_Text Distance;
        public TMP_Text NameText;
        public TMP_Text SpecialStatus; 
        public Image sexBG;
        public Image jobIcon;
        
        /// <summary>
        /// Ignores outside requests to change selectability, because SetData sets Selectable from
        /// attendance.
        /// </summary>
        public override void SetSelectable(bool value){}

        public void SetData(CharacterEntity characterEntity,I_FollowableTarget target)
        {
            SetData(characterEntity);
            jobIcon.sprite = characterEntity.Job.GetJobIcon(SpriteTable.Size.small);
            // 999 is the value shown when the target is null and also the clamp limit, so a
            // distance of 1500 displays as 999 formatted with "F".
            float distance = 999f;
            if (characterEntity.IsAttendance)
            {
                if (ObjectUtility.IsNotNull(target))
                    distance = Mathf.Clamp(GameMathTools.GetP2PDistance(characterEntity.Position, target.GetPosition()), 0, 999);
                Distance.text = distance.ToString("F") + Framework.I18nMgr.GetText("米");
                Selectable = true;
                if (sexBG != null)
                {
                    sexBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                }
            }
            else
            {
                // Absent characters get a dash in a near-black color, and the status text set by
                // the one-argument SetData is overwritten.
                Distance.text = "-";
                Distance.color = ColorHelper.ReplateA(Color.black, 0.88f);
                SpecialStatus.text = Framework.I18nMgr.GetText("不在学校");
                SpecialStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                Selectable = false;
                if (sexBG != null)
                {
                    sexBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
                }
            }
        }

        public override void SetData(CharacterEntity character)
        {
            base.SetData(character);
            NameText.text = character.Name;
            SpecialStatus.text = Framework.I18nMgr.GetText("空闲");
            SpecialStatus.color=ColorPlatteUtil.GlobalTable.KeyColor_good;
            // A non-null SpecialStatus replaces the default status text and swaps the good color
            // for the normal one.
            if(character.SpecialStatus != null)
            {
                SpecialStatus.text = character.SpecialStatus.textCmoounicateData;
                SpecialStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
            }       
        }
    }
}
