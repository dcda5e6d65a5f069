/*
 * Fills a tooltip for one member job: the job badge, its localized description, and one condition
 * cell per entry in the job's PAC array.
 */
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class ClubPositionTips : MonoBehaviour
    {
        [SerializeField]
        MemberJobDefinitionWidget memberJobDefinitionWidget;
        public Transform positionEffectRoot;
        [SerializeField] TMP_Text pointDescTxt;

        public SimpleElementContainer<ClubPositionConditionElementCell> effectTips;

        public void SetData(ClubConfig clubConfig, MemberJobDefinition jobDefinition)
        {
            memberJobDefinitionWidget.SetData(jobDefinition);

            pointDescTxt.text = jobDefinition.descriptionI18n.GetText();

            // The cell container is created on first use and reused on later calls.
            if (effectTips == null)
            {
                effectTips = new SimpleElementContainer<ClubPositionConditionElementCell>(ObjectTable.GetUIPrefab<ClubPositionConditionElementCell>(), positionEffectRoot);
            }
            using (var ini = effectTips.InitVisibleElementByScope())
            {
                if (jobDefinition.PAC.Length > 0)
                {
                    foreach (PowerAddtionCondition pac in jobDefinition.PAC)
                    {
                        var element = ini.TakeOne();
                        element.SetData(pac);
                    }
                }
                else
                {
                    // An empty PAC array still yields one cell set with null, so the list is never
                    // blank.
                    var element = ini.TakeOne();
                    element.SetData(null);
                }
            }
        }
    }
}
