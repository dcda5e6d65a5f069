/*
 * Toggles a search group: turning the toggle on shows the group and focuses its input, and
 * CloseInputField hides the group, unticks the toggle and clears the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SearchUIShower : MonoBehaviour
{
    public GameObject SearchGroup;
    public TMP_InputField inputFieldUI;
    public Toggle SearchToggle;

    public void onValueChange(bool isOn){
        // The parameter is overwritten, so the toggle's own state decides.
        isOn = SearchToggle.isOn;
        if(!isOn){
            SearchGroup.SetActive(false);
        }
        else{
            SearchGroup.SetActive(true);
            inputFieldUI.ActivateInputField();
        }
    }

    public void CloseInputField(){
        SearchGroup.SetActive(false);
        SearchToggle.isOn = false;
        inputFieldUI.text = "";
    }
}
