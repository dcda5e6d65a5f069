/*
 * Holds a requirement text and two state images for sufficient and insufficient; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using TMPro;

public class ClassSeatRequirementBlock : MonoBehaviour
{
    public TextMeshProUGUI requiremntText;
    public Image sufficientState;
    public Image insufficientState;
}
