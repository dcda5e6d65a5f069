/*
 * Shows a character's talent for a club as a letter grade, and destroys its own game object when
 * the talent is too low to show.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubTagBlock : MonoBehaviour
    {
        public TextMeshProUGUI nameTMP;
        public TextMeshProUGUI levelTMP;

        /// <summary>
        /// Returns false when either input is missing or the grade is too low. Example results:
        /// talent 52 gives S, 48 gives A, 43 gives B, and 40 destroys the block and returns false.
        /// </summary>
        public bool SetData(Character character, ClubConfig club)
        {
            if (!club || character == null)
            {
                return false;
            }
            nameTMP.text = club.GetTalentName ();
            var talent = club.CalculateTalent(character);
            if (talent > 45)
            {
                // From here on talent is above 45, so up to 50 is A and anything higher is S.
                if (talent <= 50)
                {
                    levelTMP.text = "A";
                }
                else
                {
                    levelTMP.text = "S";
                }
                
            }
            else if (talent > 40)
            {
                levelTMP.text = "B";
            }
            else
            {
                // At 40 or below the block removes itself, and the false result tells the caller
                // no tag is shown.
                Helpers.DestroySelf(gameObject);
                return false;
            }

            return true;
            
        }
    }
}
