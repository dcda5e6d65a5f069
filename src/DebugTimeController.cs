/*
 * Debug panel where a toggle switches the environment module's debug mode and a slider sets its
 * day time. Debug mode is forced off whenever the panel is enabled or disabled, and on enable the
 * toggle is reset to match.
 */
using FrameworkNs;
using ProjectSchoolNs.EnvironmentNs;
using UnityEngine;
using UnityEngine.UI;

public class DebugTimeController : MonoBehaviour
{
    public Toggle toggle;
    public Slider slider;

    private void OnEnable()
    {
        toggle.isOn = false;
        Module<EnvironmentModule>.Instance.isDebug = false;
    }

    private void OnDisable()
    {
        Module<EnvironmentModule>.Instance.isDebug = false;
    }

    void Start()
    {
        toggle.onValueChanged.AddListener(OpenDebng);
        slider.onValueChanged.AddListener(ChangeTime);
    }

    private void OpenDebng(bool arg0)
    {
        Module<EnvironmentModule>.Instance.isDebug = arg0;
    }

    private void ChangeTime(float arg0)
    {
        Module<EnvironmentModule>.Instance.dayTime = arg0;
    }
}
