/*
 * Shows the icon and localized text for a SpecialBuildableEntry, looked up in the furniture
 * submodule's entry dictionary. An entry missing from the dictionary leaves the previous icon and
 * text unchanged.
 */
using FrameworkNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using ProjectSchoolNs.WorldNs;


namespace ProjectSchoolNs.UINs
{
    public class SpecialBuildableEntryBlock : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI text;

        public void SetData(SpecialBuildableEntry entry)
        {
            if(!Module<MapModule>.Instance.MapFurnitureSubModule.entryDict.TryGetValue(entry, out var info))
            {
                return;
            }

            icon.sprite = info.icon;
            text.text = info.textI18n.GetText();
        }
    }
}
