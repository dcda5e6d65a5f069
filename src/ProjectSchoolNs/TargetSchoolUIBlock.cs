/*
 * Holds a single text reference for a school name, with no behaviour of its own.
 */
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class TargetSchoolUIBlock:MonoBehaviour
    {
        public TextMeshProUGUI schoolName;
    }
}
