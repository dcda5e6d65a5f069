/*
 * UI block holding references to a background image, an icon and a text field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimeIntervalBlock : MonoBehaviour
{
    public Image BG;
    public Image icon;
    public TextMeshProUGUI Text;
}
