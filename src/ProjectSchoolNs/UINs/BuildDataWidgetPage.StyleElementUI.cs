/*
 * The base for furniture style controls, each of which maps a UI control to an int selection
 * index. SetIndex pushes an index into the control. A change in the control goes through
 * OnSelectOption, which stores the index and raises OnSelectionChanged.
 */
using System;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public abstract class FurnitureStyleElementUI : UIInfoWidget<FurnitureStyleElement>
    {
        public Action<int> OnSelectionChanged;

        public int currentSelection;
        
        public abstract void SetIndex(int index);

        public override void SetData(FurnitureStyleElement data)
        {
            base.SetData(data);
        }

        public void OnSelectOption(int index)
        {
            currentSelection = index;
            OnSelectionChanged?.Invoke(currentSelection);
        }
    }
}
