/*
 * Value type that maps a float to one of several character animations through inclusive ranges;
 * Sample returns the animation of the matching step.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

using Zennerix.CharacterSystem;
using FrameworkNs.UtilitiesNs;

namespace CharacterBehaviour
{
	public struct AnimationByValue
	{
		public bool IsValid { get => steps.IsNotNullOrEmpty(); }

		public AnimationByValueElement[] steps;
		private int sampleRange(float value)
		{
			if (steps.Length > 0)
			{
				// Scans from the last step, so where ranges overlap the later step wins, and a
				// value outside every range falls back to step 0. Example: ranges (0,1) and (1,2)
				// with value 1 give step 1.
				for (int i = steps.Length - 1; i >= 0; i--)
				{
					if (value == steps[i].range.x && value == steps[i].range.y || value >= steps[i].range.x && value <= steps[i].range.y)
					{
						return i;
					}
				}
				return 0;
			}
			else
			{
				return 0;
			}

		}
		public PlayCharacterAnimation Sample(float value)
		{
			return steps[sampleRange(value)].animation;
		}

		public struct AnimationByValueElement
		{
			public Vector2 range;
			public PlayCharacterAnimation animation;
		}
	}
}
