/*
 * Keeps a UI Text showing the school name, following renames only while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using T = TMPro.TMP_Text;
using FNS = FrameworkNs;
using PSNS = ProjectSchoolNs;

public class SchoolNameObject : MonoBehaviour {
    public Text schoolNameText;

    private void OnEnable() {
        // Refreshing before subscribing makes the text current even if no rename happens while the
        // object is enabled.
        RefreshName(FNS.Module<PSNS.SchoolNs.SchoolModule>.Instance.SchoolName);
        FNS.Module<PSNS.SchoolNs.SchoolModule>.Instance.onChangeSchoolName += RefreshName;
    }
    private void OnDisable() {
        FNS.Module<PSNS.SchoolNs.SchoolModule>.Instance.onChangeSchoolName -= RefreshName;
    }

    private void RefreshName(string name) {
        schoolNameText.text = name;
    }
}
