/*
 * A tween that animates a UI Slider: the float tween reads and writes its animated value directly
 * through the slider's value property.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityExtensions.Tween
{
    [TweenAnimation("Rendering/TweenSlider", "TweenSlider")]
    [System.Serializable]
    public class TweenSlider : TweenFloat<Slider>
    {
        public override float current
        {
            get
            {
                return base.target.value;
            }
            set
            {
                base.target.value = value;
            }
        }
    }

}
