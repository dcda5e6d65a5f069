/*
 * Fills a selectable list card for one map facility with its name, icon, owner stars, a type color
 * and efficiency, and optionally an occupancy status and a member-count line. The base SetData
 * always runs first and resets statusText to empty. The two richer overloads then overwrite the
 * status and count, either for a classroom check or for a wonder with a fixed limit of four
 * classes. The stored facility is what GetDataObject and the MapFacility property hand to
 * FacilityPanel, and OnSelect forwards its owner to the map selector.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using FrameworkNs;
using Zennerix.CommonUI;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UtilitiesNs;
using Helpers2;

namespace ProjectSchoolNs.UINs
{
    public class FacilityCard : CommonUIElement
    {
        [SerializeField]
        private Image iconImg;

        [SerializeField]
        private Image iconTypeImg;

        [SerializeField]
        private TextMeshProUGUI nameText;

        [SerializeField]
        private TextMeshProUGUI statusText;

        [SerializeField]
        private Image selectFrameImg;

        [SerializeField]
        private StarWidget starWidget;

        [SerializeField]
        private TextMeshProUGUI countText;

        [SerializeField]
        private Image countWarning;

        [SerializeField]
        private TextMeshProUGUI efficiencyText;
        /// <summary>
        /// Stored even when null, so GetDataObject and OnSelect reflect the last assignment, while
        /// a null call leaves all texts and images as they were.
        /// </summary>
        private MapFacility mapFacility;

        public MapFacility MapFacility => mapFacility;


        public void SetData(MapFacility mapFacility)
        {
            this.mapFacility = mapFacility;
            if (mapFacility == null)
            {
                return;
            }
            nameText.text = mapFacility.organization.GetName();
            iconImg.sprite = mapFacility.Facility.Icon;
            starWidget.SetData(mapFacility.Owner);
            // A Class owner is tinted by its grade level, and every other owner by its department
            // type.
            if (mapFacility.Owner is Class)
            {
                Class @class = mapFacility.Owner as Class;
                iconTypeImg.color = ColorPlatteUtil.GetGradeColor(@class.gridLevel);
            }
            else
            {
                iconTypeImg.color = ColorPlatteUtil.GetDepartmentTypeColor(mapFacility.Owner.type);
            }
            // Cleared here so a card reused for a plain facility does not keep a status set by the
            // overloads below.
            statusText.text = "";
            efficiencyText.text = TextUtil.Percent(mapFacility.organization.efficiency);
        }

        /// <summary>
        /// check is the class being placed and occ is the class currently using this facility, and
        /// the two are compared by reference.
        /// </summary>
        public void SetData(MapFacility mapFacility, Class check, Class occ)
        {
            SetData(mapFacility);
            if (mapFacility == null)
            {
                return;
            }
            if (occ != null)
            {
                if (occ == check)
                {
                    statusText.text = Framework.I18nMgr.GetText("当前教室");
                    statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                }
                else
                {
                    statusText.text = Framework.I18nMgr.GetFormartText("（被xx）占用", "{0}占用", occ.GetName());
                    statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }
            else
            {
                statusText.text = Framework.I18nMgr.GetText("空闲");
                statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
            // Runs only when check converts to true and the organization has a seat provider,
            // otherwise countText and countWarning keep what they showed before. Example: 32
            // members and a capacity of 30 give "32/30" with 30 in the bad color and the warning
            // shown, while 30/30 is not over capacity.
            if ((bool)check && mapFacility.organization.TryGetModule<SeatProviderWidget>(out var module))
            {
                int memberCount = check.ClassMember.MemberCount;
                int capacity = module.CalculateCapacity();
                bool overCapacity = memberCount > capacity;
                string memberText = memberCount.ToString();
                string capacityText = capacity.ToString();
                if (overCapacity)
                {
                    capacityText = Helpers2.Extensions.ColorRichText(capacityText, ColorPlatteUtil.GlobalTable.KeyColor_bad);
                }
                countText.text = memberText + "/" + capacityText;
                countWarning.gameObject.SetActive(overCapacity);
            }
        }

        /// <summary>
        /// A wonder is shared by up to four classes, which are listed in others, and a null wonder
        /// returns before even the base data is set.
        /// </summary>
        public void SetData(Wonder wonder, Class check, List<Class> others)
        {
            if (wonder == null)
            {
                return;
            }
            SetData(wonder.organization.MapFacility);
            if (others != null)
            {
                // Being already in the list takes priority over the limit, so the check class sees
                // its own slot even when four are taken.
                if (others.Contains(check))
                {
                    statusText.text = Framework.I18nMgr.GetText("当前教室");
                    statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                }
                else if (others.Count >= 4)
                {
                    statusText.text = Framework.I18nMgr.GetText("设施已满");
                    statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
                else
                {
                    statusText.text = Framework.I18nMgr.GetText("可用");
                    statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
            }
            else
            {
                statusText.text = Framework.I18nMgr.GetText("可用");
                statusText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
            // A null others counts as zero, so the line reads "0/4", while four other classes give
            // "4/4" alongside the full status.
            countText.text = $"{others?.Count ?? 0}/{4}";
        }

        public override GameObject GetUIPanel()
        {
            return base.gameObject;
        }

        public override object GetDataObject()
        {
            return mapFacility;
        }

        public override void OnSelect()
        {
            base.OnSelect();
            // Selecting the card also selects the owner on the map, so this expects SetData to
            // have stored a facility.
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(mapFacility.Owner);
            if ((bool)selectFrameImg)
            {
                selectFrameImg.gameObject.SetActive(value: true);
            }
        }

        public override void OnDeSelect()
        {
            base.OnDeSelect();
            if ((bool)selectFrameImg)
            {
                selectFrameImg.gameObject.SetActive(value: false);
            }
        }
    }
}
