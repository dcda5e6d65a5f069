// Stand-in for EasingCore (used by FancyScrollView): the easing curves a scroll animation may take.
using System;

namespace EasingCore
{
    /// <summary>
    /// Only seven curves exist here; EasingCore's Ease also has sine, quart, expo, back, bounce and
    /// other forms.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }

    public delegate float EasingFunction(float t);

    public static class Easing
    {
        public static EasingFunction Get(Ease type)
        {
            switch (type)
            {
                case Ease.InQuad: return t => t * t;
                case Ease.OutQuad: return t => t * (2f - t);
                case Ease.InOutQuad: return t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t => t * t * t;
                case Ease.OutCubic: return t => 1f + (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InOutCubic: return t => t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                default: return t => t;
            }
        }
    }
}
