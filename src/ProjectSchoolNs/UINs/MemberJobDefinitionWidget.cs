/*
 * Displays one member job definition as its localized name on a background tinted with the job's
 * color. The definition is kept so callers can read it back through Data.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace ProjectSchoolNs.UINs
{
    public class MemberJobDefinitionWidget : MonoBehaviour
    {
        [SerializeField] TMP_Text jobNameText;
        [SerializeField] Image bg;

        ProjectSchoolNs.ClubNs.MemberJobDefinition job;

        public ProjectSchoolNs.ClubNs.MemberJobDefinition Data
        {
            get { return job; }
        }

        public void SetData(ProjectSchoolNs.ClubNs.MemberJobDefinition job)
        {
            this.job = job;

            jobNameText.text = job.nameI18n.GetText();
            bg.color = job.color;
        }
    }
}
