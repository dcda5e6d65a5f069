/*
 * Holds a TextMeshPro label and replaces its whole text through `SetData`.
 */
using UnityEngine;
using TMPro;

namespace ProjectSchoolNs
{
public class TextTips:MonoBehaviour
    {
        public TextMeshProUGUI tipsData;

        public void SetData(string data)
        {
            tipsData.text = data;
        }
    }
}
