/*
 * Displays one exhibition facility slot: an icon, a name and used/total exhibit points for the
 * facility's organization, or an empty button when the slot's ExhibitionWidget is null. The focus
 * button moves the view to the facility. Clicking the content also selects its organization on the
 * map. Hovering the icon builds a facility detail tip on demand through GetTips.
 */
namespace ProjectSchoolNs.UINs
{
    using FrameworkNs;
    using ProjectSchoolNs.CourseNs;
    using ProjectSchoolNs.OrganizationalNs;
    using ProjectSchoolNs.WorldNs;
    using UnityEngine;
    using UnityEngine.UI;

    public class ExhibitionFacilityUIWidget : DataUIWidgetBase<(ExhibitionWidget, CategoryType)>
    {
        [SerializeField]
        TipsProxy iconTips;

        [SerializeField]
        Image iconImg;

        [SerializeField]
        TMPro.TMP_Text nameTxt;

        [SerializeField]
        TMPro.TMP_Text capacityTxt;

        [SerializeField]
        Button focusBtn;

        [SerializeField]
        Button contentBtn;

        [SerializeField]
        Button emptyBtn;

        [SerializeField]
        GameObject contentGo;

        private void Awake()
        {
            if (focusBtn)
            {
                focusBtn.onClick.AddListener(OnClickFocus);
            }

            if (emptyBtn)
            {
                emptyBtn.onClick.AddListener(OnClickEmpty);
            }

            if (contentBtn)
            {
                contentBtn.onClick.AddListener(OnClickContent);
            }

            // The tip object is not built here; the tips proxy calls GetTips when it needs one.
            this.iconTips.SetCallback(this.GetTips);
        }

        private GameObject GetTips()
        {
            // No exhibition means no tip: returning null gives the proxy nothing to show.
            if (GenericData.Item1 is null)
            {
                return null;
            }

            var go = Zennerix.ObjectTable.GetUIDataInstance("FacilityDetialTips", UILayer.MiddleUI);
            var facilityBuildConfig = FacilityPartPage.CreateConfig(this.GenericData.Item1.organization);
            go.GetComponent<FacilityDetailTips>().SetData(facilityBuildConfig);
            return go;
        }

        private void OnClickContent()
        {
            if (GenericData.Item1 is null)
            {
                return;
            }

            // The view is focused first and the organization is then selected, so the content
            // button does what the focus button does and also selects.
            GenericData.Item1.organization.MapFacility.Focus();
            Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SelectObject(GenericData.Item1.organization);
        }

        private void OnClickEmpty()
        {
        }

        private void OnClickFocus()
        {
            if (GenericData.Item1 is null)
            {
                return;
            }
            GenericData.Item1.organization.MapFacility.Focus();
        }

        protected override void RefreshUI((ExhibitionWidget, CategoryType) t)
        {
            // An empty slot swaps the content for the empty button and leaves the icon, name and
            // capacity fields untouched.
            if (t.Item1 is null)
            {
                this.contentGo.SetActive(false);
                this.emptyBtn.gameObject.SetActive(true);
                return;
            }

            this.contentGo.SetActive(true);
            this.emptyBtn.gameObject.SetActive(false);
            this.iconImg.sprite = t.Item1.organization.GetIcon();
            this.nameTxt.text = t.Item1.organization.GetName();
            // For example, 30 exhibit points in a capacity of 50 reads 30/50.
            this.capacityTxt.text = $"{t.Item1.ExhibitsPoint}/{t.Item1.Capacity}";
        }
    }
}
