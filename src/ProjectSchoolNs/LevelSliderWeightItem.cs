/*
 * Level slider entry with a color, a weight and an icon, plus a title and a subtitle that are each
 * shown only when their own flag is set.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public struct LevelSliderWeightItem
    {
        public Color Color;
        public float Weight;
        public Sprite Icon;
        public bool ShowTitle;
        public string Title;
        public string SubTitle;
        public bool ShowSubTitle;
    }
}
