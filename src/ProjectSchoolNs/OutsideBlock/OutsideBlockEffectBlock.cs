/*
 * Fills one effect row in the plot inspector with the effect's icon, describe1 as title and
 * describe2 as value.
 */
using Zennerix;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.OutsideBlock
{
    public class OutsideBlockEffectBlock:MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI title;
        public TextMeshProUGUI value;

        public void SetData(OutAreaEffect variable)
        {
            icon.sprite = variable.Icon;
            title.text = variable.describe1;
            value.text = variable.describe2;
        }
    }
}
