/*
 * Holds a group title label and the container that candidate entries are parented under.
 */
using TMPro;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    public class ProductCandidateGroup : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public RectTransform container;
    }
}
