/*
 * Asset data for one message box, created from the DataTable/Tools menu. The two getters resolve
 * the localized title and message, and the message is also passed through TextProcess.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs;
[CreateAssetMenu(fileName = "MessageBoxConfig", menuName = "DataTable/Tools/MessageBoxConfig")]
[System.Serializable]
public class MessageBoxConfig : SerializedScriptableObject
{
    public I18nText titleI18n;

    [Multiline(6)]
    public I18nText messageI18n;
    public Sprite icon;
    public CommonButton.CommonButtonConfig[] Buttons;
    public bool canClose;
    public float Priority;
    [PostI18nText]
    public string GetTitle() => titleI18n.GetText();

    [PostI18nText]
    public string GetMessage() => messageI18n.GetText().TextProcess();

    public string TempleteWindowKey = "CommonMessageBox2";
}
