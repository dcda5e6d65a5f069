/*
 * On each enable, lists graduation counts per target major and totals them per major difficulty.
 * Majors in the completion dictionary that the target major module cannot resolve are skipped.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GraduationDataPanel : MonoBehaviour
    {
        public GridView majorDetialList;
        public TextMeshProUGUI[] GraduationCountByMajorDifficuty;
        public GameObject emptyMark;

        public class MajorData
        {
            public TargetMajorItem major;
            public int graduationCount;
        }
        
        private void OnEnable()
        {
            var list = new List<MajorData>();
            // Six slots cover difficulties 1 to 6. A major of difficulty 3 adds its count to
            // countList[2].
            var countList = new int[6];
            bool hasData = false;
            foreach (var pair in Module<CharacterModule>.Instance.StudentSubModule.majorCompleteDict)
            {
                if (Module<TargetMajorModule>.Instance.TryGetTargetMajor(pair.Key, out var major))
                {
                    MajorData data = new MajorData();
                    data.major = major;
                    data.graduationCount = pair.Value;

                    list.Add(data);
                    countList[data.major.difficulty - 1] += data.graduationCount;
                    hasData = true;
                }
            }

            majorDetialList.UpdateContents(list);

            for (int i = 0; i < countList.Length; i++)
            {
                GraduationCountByMajorDifficuty[i].text = countList[i].ToString();
            }

            // The empty marker shows when no major resolved, even if the completion dictionary had
            // entries.
            emptyMark.SetActive(!hasData);
        }
    }
}
