/*
 * Draws one teaching pipeline tab. It shows the pipeline's student source name, poster icon and
 * count of students to generate, or an unconfigured state with the bad key colour and a
 * placeholder icon. The last pipeline passed to SetData is kept so that OnEnable can redraw it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class TeachingPipelineTab : MonoBehaviour
    {
        public TextMeshProUGUI nameText;
        public Image icon;
        public Image nullIcon;
        public TextMeshProUGUI countText;
        public GameObject CountGO;
        public Toggle toggle;
        public Button deleteButton;
        public ProjectSchoolNs.RedPointNs.RedPointDisplay redPoint;
        public Color nameColor;

        /// <summary>
        /// The last pipeline given to SetData. It is null until SetData is first called.
        /// </summary>
        private TeachingPipeline pipeline;

        private void OnEnable()
        {
            SetData(pipeline);
        }

        private void Update()
        {
            // Calling OnSelect or OnDeselect every frame keeps the toggle's selected look matching
            // isOn, even after focus moves elsewhere.
            if (toggle.isOn)
            {
                toggle.OnSelect(null);
            }
            else
            {
                toggle.OnDeselect(null);
            }
        }

        public void SetStudentSource(StudentSourceInstance studentSource)
        {
            var hasStudentSource = studentSource != null;
            icon.gameObject.SetActive(hasStudentSource);
            nullIcon.gameObject.SetActive(!hasStudentSource);
            if (hasStudentSource)
            {
                nameText.text = studentSource.config.siteNameI18n.GetText();
                nameText.color = this.nameColor;
                icon.sprite = studentSource.config.characterPost;

                var outTimeCount = studentSource.studentToGenerate;
                countText.text = outTimeCount.ToString();
                CountGO.SetActive(true);
            }
            else
            {
                nameText.text = FrameworkNs.Framework.I18nMgr.GetText("未配置");
                nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                countText.text = null;
                CountGO.SetActive(false);
            }
        }

        public void SetData(TeachingPipeline pipeline)
        {
            this.pipeline = pipeline;

            // A null pipeline is still stored, so the next OnEnable will not redraw the old one,
            // but the visible texts and icons are left as they were.
            if (pipeline == null)
            {
                return;
            }

            SetStudentSource(pipeline.studentSource);
        }
    }
}
