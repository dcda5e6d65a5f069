/*
 * Displays four school score currencies (culture, science, arts and sports), refreshed on Start
 * and again on every SchoolModule.OnCurrencyChange. Each score goes through the same steps. The
 * label text is set, then the label is dimmed to white at 20% alpha when the score is zero or
 * below, or given its category colour otherwise. When the value differs from the cached field, the
 * field is updated, the block's tween plays forward, and a one-shot sound plays. In infinity-money
 * mode all four texts are then replaced with ∞.
 */
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityExtensions.Tween;
using TMPro;

namespace ProjectSchoolNs
{
    public class SocietyScoreShower : MonoBehaviour
    {
        public TextMeshProUGUI CultureScore;
        public TextMeshProUGUI ScienceScore;
        public TextMeshProUGUI ArtsScore;
        public TextMeshProUGUI SportsScore;
        public GameObject Cultureblock;
        public GameObject Scienceblock;
        public GameObject Artsblock;
        public GameObject Sportsblock;
        /// <summary>
        /// Cached last values start at 0, so the first Refresh animates any score that is already
        /// non-zero, while a zero score stays still.
        /// </summary>
        int culture;
        int science;
        int arts;
        int sports;
        // Start is called before the first frame update
        void Start()
        {
            // Refresh runs on every currency change, not only on score changes; the change checks
            // below keep unrelated changes from animating.
            Module<SchoolModule>.Instance.OnCurrencyChange += Refresh;
            Refresh();
        }

        void Refresh()
        {
            // A destroyed Unity object compares false, so this returns early once the culture
            // label is gone. Only this label is checked.
            if (!CultureScore)
                return;
            
            int  value = Module<SchoolModule>.Instance.GetCurrency(
                CurrencyType.CultureScore);
            CultureScore.text = value.ToString();
            
            if(value <= 0)
            {
                CultureScore.color =  ColorHelper.ReplateA(Color.white,0.2f);
            }
            else
            {
                CultureScore.color = ColorPlatteUtil.GlobalTable.CategoryColor_culture;
            }
                
            // Only a real change of value triggers the tween and the sound, so repeated refreshes
            // with the same score stay silent.
            if (value != culture)
            {
                culture = value;
                Cultureblock.GetComponent<TweenPlayer>()
                            .SetForwardDirectionAndEnabled();
                Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/Qixian"); 
            }   
            value       = Module<SchoolModule>.Instance.GetCurrency(CurrencyType.ScienceScore);
            ScienceScore.text = value.ToString();
            if(value <= 0)
            {
                ScienceScore.color =  ColorHelper.ReplateA(Color.white,0.2f);
            }
            else
            {
                ScienceScore.color = ColorPlatteUtil.GlobalTable.CategoryColor_science;
            }
            if (value != science)
            {
                science = value;
                Scienceblock.GetComponent<TweenPlayer>()
                            .SetForwardDirectionAndEnabled();
                Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/Qixian"); 
            }
            value      = Module<SchoolModule>.Instance.GetCurrency(CurrencyType.ArtsScore);
            ArtsScore.text = value.ToString();
            if(value <= 0)
            {
                ArtsScore.color =  ColorHelper.ReplateA(Color.white,0.2f);
            }
            else
            {
                ArtsScore.color = ColorPlatteUtil.GlobalTable.CategoryColor_arts;
            }
            if (value != arts)
            {
                arts = value;
                Artsblock.GetComponent<TweenPlayer>()
                         .SetForwardDirectionAndEnabled();
                Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/Qixian");
            }           
            value       = Module<SchoolModule>.Instance.GetCurrency(CurrencyType.SportsScore);
            SportsScore.text = value.ToString();
            if(value <= 0)
            {
                SportsScore.color =  ColorHelper.ReplateA(Color.white,0.2f);
            }
            else
            {
                SportsScore.color = ColorPlatteUtil.GlobalTable.CategoryColor_sports;
            }
            if (value != sports)
            {
                sports = value;
                Sportsblock.GetComponent<TweenPlayer>()
                           .SetForwardDirectionAndEnabled();
                Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/Qixian");
            }

            // Applied last, so colours and animations still follow the real values and only the
            // displayed text changes.
            if (Module<GameModeModule>.Instance.IsInfinityMoney)
            {
                CultureScore.text = "∞";
                ScienceScore.text = "∞";
                SportsScore.text  = "∞";
                ArtsScore.text    = "∞";
            }
        }
    }
}
