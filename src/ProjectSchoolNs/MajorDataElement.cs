/*
 * Fills one list row with a major's block and its number of graduates as text from
 * TextTable.NumberOfPeople. If the data is null, the row is left unchanged.
 */
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class MajorDataElement : DataUIWidgetBase<GraduationDataPanel.MajorData>
    {
        public TargetMajorUIBlock majorData;
        public TextMeshProUGUI counter;

        protected override void RefreshUI(GraduationDataPanel.MajorData data)
        {
            if (data == null)
            {
                return;
            }

            majorData.SetData(data.major);
            
            counter.text = TextTable.NumberOfPeople(data.graduationCount);
        }
    }
}
