/*
 * Static pointer checks read from InputModule; IsOnScene also holds over scene UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiStatic : MonoBehaviour
{
    public static bool IsOnUI { get => ProjectSchoolNs.InputModule.IsOnUI; }
    public static bool IsOnScene { get => !ProjectSchoolNs.InputModule.IsOnUI || ProjectSchoolNs.InputModule.IsOnSceneUI; }
    void Update()
    {
    }
}
