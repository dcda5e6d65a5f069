/*
 * Level slider entry with a color, a rate and a title that is shown only when its flag is set.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public struct LevelSliderRateItem
    {
        public Color Color;
        public bool ShowTitle;
        public float Rate;
        public string Title;
    }
}
