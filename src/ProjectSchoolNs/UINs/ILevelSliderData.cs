/*
 * Data for a level slider: an overall progress value, a list of items that each have three colors,
 * content text and a rate, a list of counter strings, two display flags, and a PrepareData step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public interface ILevelSliderData
    {
        public float ValueProgress { get; }
        public IReadOnlyList<ILevelSliderItemData> ItemDatas { get; }
        public IReadOnlyList<string> Counter { get; }

        public bool ShowCounterTexts { get; }
        public bool ShowItemContent { get; }

        public void PrepareData();
    }

    public interface ILevelSliderItemData
    {
        public Color BgColor { get; }
        public Color ContentColor { get; }
        public Color BlockColor { get; }
        public string Content { get; }
        public float Rate { get; }
    }
}
