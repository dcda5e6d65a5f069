/*
 * Holds the name, stake text and head image for one investor row in the relation inspector.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class StudentSourceInvestorBlock:MonoBehaviour
    {
        public TextMeshProUGUI schoolNameText;
        public TextMeshProUGUI stakeText;
        public Image head;
    }
}
