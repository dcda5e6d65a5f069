/*
 * Holds three text fields for a message box and has no behaviour of its own.
 */
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class CultivationCompeletedMessageBox : MonoBehaviour
    {
        public TextMeshProUGUI TypeRichText;
        public TextMeshProUGUI FormerText;
        public TextMeshProUGUI CurrentText;
    }
}
