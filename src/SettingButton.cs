/*
 * Opens the assigned settings window when the Config button is clicked. The listener is added once
 * in Start, and nothing happens if no window is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingButton : MonoBehaviour
{
    [SerializeField] GameObject settingWindow;

    public Button Config;

    private void Start()
    {
        Config.onClick.AddListener(OpenConfigWindow);
    }

    void OpenConfigWindow()
    {
        if (settingWindow)
        {
            settingWindow.gameObject.SetActive(true);
        }
    }
   

}
