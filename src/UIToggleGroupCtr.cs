/*
 * Collects every child Toggle, including inactive ones, and turns a toggle switching on into an
 * OnSelect call carrying that toggle's position in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIToggleGroupCtr : MonoBehaviour
{
    public List<Toggle> toggles;

    public UnityEvent<int> OnSelect;
    public void GetToggles()
    {
        toggles = new();
        toggles.AddRange(GetComponentsInChildren<Toggle>(true));
        for (int i = 0; i < toggles.Count; i++)
        {
            // Copy the loop counter so each listener keeps its own index instead of sharing the
            // final value of i.
            var index = i;
            toggles[i].onValueChanged.AddListener((bool isOn) =>
            {
                if(isOn)
                OnSelect.Invoke(index);
            });
        }
    }
}
