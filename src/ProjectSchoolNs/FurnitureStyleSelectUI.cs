/*
 * Builds one selector widget per element of a furniture style under StyleRoot, and reports the
 * full selection whenever any widget changes. After SetData, CurrentSelection, data.tempSelection
 * and the array passed to OnSelectionChanged are the same instance, so listeners see later edits
 * to it.
 */
using System;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class FurnitureStyleSelectUI : UIInfoWidget<FurnitureStyle>
    {
        public Transform StyleRoot;
        public int[] CurrentSelection;
        public Action<int[]> OnSelectionChanged;

        public override void SetData(FurnitureStyle data)
        {
            base.SetData(data);
            if (data == null)
            {
                gameObject.SetActive(false);
                return;
            }

            if (data.tempSelection == null)
            {
                data.tempSelection = new int[data.elements.Length];
            }

            if (data.defualtSelection != null && data.defualtSelection.Length >= data.elements.Length)
            {
                // A complete default replaces tempSelection with a copy of it, so picks made
                // afterwards leave defualtSelection as it is.
                data.tempSelection = (int[])data.defualtSelection.Clone();
            }

            // Old widgets are destroyed first so that repeated SetData calls do not stack
            // selectors.
            Helpers.DestroyAllChild(StyleRoot);

            CurrentSelection = data.tempSelection;

            gameObject.SetActive(true);
            for (int i = 0; i < data.elements.Length; i++)
            {
                var item = data.elements[i];
                var ui = item.GetSelectUI();
                
                ui.transform.SetParent(StyleRoot);
                ui.SetData(item);
                ui.SetIndex(data.tempSelection[i]);
                ui.transform.localScale = Vector3.one;
                // Copying i gives each lambda its own element index, because the for-loop variable
                // is shared across iterations.
                var index = i;
                
                ui.OnSelectionChanged += value =>
                {
                    CurrentSelection[index] = value;
                    data.tempSelection = CurrentSelection;
                    OnSelectionChanged?.Invoke(CurrentSelection);
                };
            }
        }
    }
}
