/*
 * Fills a small portrait card with name, icon, job background and job icon. It also shows a
 * satisfaction icon only when satisfaction is low. Every UI field is optional and is skipped when
 * unassigned. The card does not subscribe to events, so it shows the data as of the last SetData
 * call.
 */
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StudentPortraitCard : CharacterCardV2
{
    public TextMeshProUGUI CharacterName;
    public Image characterIcon;
    public Image iconBg;
    public Image jobIcon;
    public Image Satisfaction_icon;

    public override void SetData(CharacterEntity character)
    {
        // Assigned with no null check, so the name and icon steps below require a non-null
        // character.
        curCharacter = character;
        if (CharacterName != null)
        {
            CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        }

        if (characterIcon != null)
        {
            characterIcon.sprite = curCharacter.CharacterInfo.Icon;
        }



        if (curCharacter != null)
        {
            // (s + 100) / 40 floored below 2 means satisfaction under -20. For example, -30 gives
            // 70/40 = 1.75, floored to 1, so the icon shows. At -20 it gives 80/40 = 2, so the
            // icon is hidden.
            if (Satisfaction_icon != null && Mathf.FloorToInt((curCharacter.CharacterInfo.Satisfaction + 100f) / 40f) < 2)
            {
                Satisfaction_icon.gameObject.SetActive(value: true);
                Satisfaction_icon.sprite = SpriteTable.GetSatisfactionIcon(curCharacter.CharacterInfo.Satisfaction);
            }
            else if (Satisfaction_icon != null)
            {
                Satisfaction_icon.gameObject.SetActive(value: false);
            }
            if (iconBg != null)
            {
                // The background sprite comes straight from the job rather than from a job-type
                // switch.
                iconBg.sprite = character.Job.portraitBG;
            }
            if (jobIcon != null)
            {
                jobIcon.sprite = curCharacter.Job.GetJobIcon(SpriteTable.Size.small);
            }
        }
    }
}
