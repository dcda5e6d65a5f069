/*
 * Holds the UI references for a block with a background, an icon, a name and a build button with
 * its label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
	public class NoClassRoomBlock : MonoBehaviour
	{
		public Image BG;
		public Image icon;
		public TextMeshProUGUI Name;
		public Button buildButton;
		public TextMeshProUGUI buttonText;
    }
}
