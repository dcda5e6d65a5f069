/*
 * Tab header for one student source. SetData fills the static icons and the site name, and Update
 * refreshes the recruitment progress every frame from the bound source. While recruiting, the tab
 * shows either a pause marker once generation has finished or a progress fill with a countdown to
 * the next application. When recruitment is stopped it shows the fill in the warning colour with a
 * paused label.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using System;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class StudentSourceTab : SimpleTabTitle
    {
        public Image targetMajor;
        public Image Star;
        public Image StudentSourceIcon;
        public SampleSlider fill;
        public TextMeshProUGUI countTxt;
        public TextMeshProUGUI ProgressTxt;
        public GameObject PauseGO;
        public TextMeshProUGUI siteNameTxt;
        /// <summary>
        /// Set only through SetData at runtime; Update reads it every frame.
        /// </summary>
        [NonSerialized]
        public StudentSourceInstance studentSource;

       

        public void SetData(StudentSourceInstance studentSource)
        {
            this.studentSource = studentSource;
            StudentSourceIcon.sprite = studentSource.config.characterPost;
            targetMajor.sprite = studentSource.targetMajor.icon;
            siteNameTxt.text = studentSource.config.siteNameI18n.GetText();
            // The target major's difficulty is used as an index into the level icon array.
            Star.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[studentSource.targetMajor.difficulty];
            Star.SetNativeSize();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Re-reads the localized site name each time the tab is enabled, if a source is bound.
            if (studentSource != null)
            {
                siteNameTxt.text = studentSource.config.siteNameI18n.GetText();
            }
        }

        void Update()
        {
            if (studentSource.isRecruiting)
            {
                if (studentSource.isGeneratingFinished)
                {
                    // Recruiting with generation finished shows the pause marker and hides the
                    // fill.
                    PauseGO.SetActive(true);
                    fill.gameObject.SetActive(false);
                }
                else
                {
                    fill.gameObject.SetActive(true);
                    fill.value = studentSource.progress;
                    // The normal colour marks active recruiting, while the paused branch below
                    // uses the warning colour.
                    fill.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                    PauseGO.SetActive(false);
                    
                    // The progress label is optional, so it is checked before writing.
                    if (ProgressTxt)
                    {
                        // The remaining time is split into days and hours. A day count of 0 shows
                        // hours only, so (1, 5) shows as one day and five hours, and (0, 5) as
                        // five hours.
                        var (day, hour) = studentSource.NextTime();
                        if (day > 0)
                        {
                            ProgressTxt.text = Framework.I18nMgr.GetFormartText("(下次申请)x天y时", "{0}天{1}小时", day, hour);
                        }
                        else
                        {
                            ProgressTxt.text = Framework.I18nMgr.GetFormartText("(下次申请)x时", "{0}小时", hour);
                        }
                    }
                }
            }
            else
            {
                // When not recruiting, the fill keeps the current progress but does not change
                // PauseGO or the fill's active state.
                fill.value = studentSource.progress;
                fill.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                if (ProgressTxt)
                {
                    ProgressTxt.text = Framework.I18nMgr.GetText("暂停");
                }
            }
        }
    }
}
