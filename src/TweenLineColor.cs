/*
 * Tweens a LineRenderer's colour: reads the start colour (white without a target) and writes both
 * the start and end colours.
 */
using UnityEngine;
using UnityExtensions.Tween;

[TweenAnimation("Rendering/TweenLineColor", "TweenLineColor")]
[System.Serializable]
internal class TweenLineColor : TweenColor<LineRenderer>
{
	public override Color current 
	{
		get 
		{ 
			return target ? target.startColor : Color.white;
		}
		set 
		{
			if (target)
			{
				target.startColor = value;
				target.endColor = value;
			}
		}
	}

}
