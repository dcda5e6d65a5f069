/*
 * Builds a scrolling credits list from CreditsConfig rows in Awake, then times its slide tween.
 * Rows are processed in order. Image rows and blank rows go straight under contentRoot. A title
 * row starts a new CreditsGroup, and each plain name row goes into the most recent group's
 * nameRoot. After a one-frame delay, contentRoot's height sets the tween's end point, its duration
 * and the window in which the slide runs.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using Zennerix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// One titled section of the credits, whose nameRoot receives the name rows that follow its
    /// title.
    /// </summary>
    public class CreditsGroup : MonoBehaviour
    {
        public TextMeshProUGUI title = null;
        public RectTransform nameRoot = null;
    }

    public class CreditsPanel : UIPanelBase
    {
        [SerializeField] RectTransform contentRoot = null;
        [SerializeField] TextMeshProUGUI nameRowPrefab = null;
        [SerializeField] GameObject imageRowPrefab = null;
        [SerializeField] private TweenPlayer tween = null;
        [SerializeField] float slideSpeed = 100;
        [SerializeField] Vector2 waitTime = new Vector2(0.5f, 1f);
        private void Awake()
        {
            Helpers.DestroyAllChild(contentRoot);
            
            CreditsGroup group = null;

            var language = LanguageUtility.ToDefineLanguage(Framework.I18nMgr.CurrentLanguage);
            bool isChinese = (language == DefineLanguage.ChineseSimplified ||
                              language == DefineLanguage.ChineseTraditional);

            var creditsConfig = Framework.ConfigMgr.GetConfig<CreditsConfig>();

            foreach (var row in creditsConfig.rows)
            {
                // Simplified or Traditional Chinese uses the chinese column and any other language
                // uses english; image rows use this value as a file name under imageFolderPath.
                string name = (isChinese) ? row.chinese : row.english;

                if (row.isImage)
                {
                    var tmp = Instantiate(imageRowPrefab, contentRoot);
                    tmp.name = row.chinese;
                    // If nothing is found at that Resources path, Resources.Load returns null and
                    // the image is left without a sprite.
                    tmp.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>(System.IO.Path.Join(creditsConfig.imageFolderPath, name));
                    
                }
                else if(row.isTitle)
                {
                    group = ObjectTable.GetUIDataInstanceComponment<CreditsGroup>("", UILayer.MiddleUI, contentRoot);
                    group.name = row.chinese;
                    group.title.text = name;
                    // Clears children the group prefab may carry so the section holds only rows
                    // from the config.
                    Helpers.DestroyAllChild(group.nameRoot);
                }
                else if (row.isEmpty)
                {
                    var tmp = Instantiate(nameRowPrefab, contentRoot);
                    tmp.name = "empty";
                    tmp.text = " ";
                }
                else if(group)
                {
                    var tmp = Instantiate(nameRowPrefab, group.nameRoot);
                    tmp.name = row.chinese;
                    tmp.text = name;
                }
            }
            
            Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
            {

                // The panel can be destroyed during the one-frame wait, and this test ends the
                // callback in that case.
                if (!this) return;
                
                var animation = tween.GetAnimation<TweenRectTransformAnchoredPosition>();

                if (animation == null) return;
                // The slide ends at the content height minus 540; with a height of 2540 the target
                // y is 2000.
                animation.to.y = contentRoot.sizeDelta.y-540;

                // Slide time plus both waits. With to.y 2000, from.x 0, slideSpeed 100 and waits
                // of 0.5 and 1, the duration is 20 + 0.5 + 1 = 21.5 seconds.
                float duration = (animation.to.y-animation.from.x) / slideSpeed + waitTime.x + waitTime.y;
                tween.duration = duration;
                // Maps the waits onto the normalized timeline: 0.5/21.5 ≈ 0.023 and 1 - 1/21.5 ≈
                // 0.953. The movement therefore fills the middle, with a pause before it and a
                // pause after it.
                animation.minNormalizedTime = waitTime.x / duration;
                animation.maxNormalizedTime = 1 - waitTime.y / duration;

            }, TimerScope.UI);
        }   
    }
}
