/*
 * Describes one satisfaction modifier: a base modify value, reason and info text, plus optional
 * steps that each cover a value range with their own modify value, texts and scene icon. Each
 * getter takes a sampled value. A negative value or an empty step array returns the base fields,
 * or Guid.Empty for the icon; otherwise sampleRange picks the step.
 */
using System;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.Serializtion;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.CharacterNs.SatisfactionNs
{
	[CreateAssetMenu(menuName = "DataTable/Character/SatisfactionModifyerConfig")]
	public class SatisfactionModifyerConfig : ScriptableObject
	{
		[UniqueId] public long Id;
		public I18nText reasonI18n;
		public I18nText infoI18n;
		public int modifyValue;
		[I18nText(true)]
		[SerializeField] Step[] stepArr;
		public float duration;
		public bool Instantaneous;
		/// <summary>
		/// Scans steps from last to first for an inclusive Range2 that contains the value. If none
		/// does, it falls back to the last step whose Range is at or below the value, and otherwise
		/// returns -1. With Range2 (0,10) and (10,20), value 10 picks index 1, because the later
		/// step is tested first.
		/// </summary>
		private int sampleRange(float value)
		{
			if (stepArr.Length != 0)
			{
				for (int i = stepArr.Length - 1; i >= 0; i--)
				{
					var stepRange = stepArr[i].Range2;
					if (value == stepRange.x && value == stepRange.y
					    || value >= stepRange.x && value <= stepRange.y)
					{
						return i;
					}
				}
				for (int i = stepArr.Length - 1; i >= 0; i--)
				{
					if (value >= stepArr[i].Range)
					{
						return i;
					}
				}
				return -1;
			}
			return -1;
		}
		[PostI18nText]
		public string GetReason(float value = -1)
		{
			if (value < 0 || stepArr == null || stepArr.Length == 0)
				return reasonI18n.GetText();
			return stepArr.ClampIndexGetValue(sampleRange(value)).ReasonI18n.GetText();
		}
		[PostI18nText]
		public string GetInfo(float value = -1)
		{
			if (value < 0 || stepArr == null || stepArr.Length == 0)
				return infoI18n.GetText();
			return stepArr.ClampIndexGetValue(sampleRange(value)).InfoI18n.GetText();
		}
		public int GetmModifyValue(float value = -1)
		{
			if (value < 0 || stepArr == null || stepArr.Length == 0)
				return modifyValue;
			int range = sampleRange(value);
			// A -1 from sampleRange falls back to step 0, and GetmModifyIcon does the same.
			return stepArr[Mathf.Max(range, 0)].ModifyValue;
		}
		public Guid GetmModifyIcon(float value)
		{
			if (value < 0 || stepArr == null || stepArr.Length == 0)
				return Guid.Empty;
			int range = sampleRange(value);
			return (Guid)stepArr[Mathf.Max(range, 0)].SceneIcon;
		}

		[Serializable]
		struct Step
		{
			[HideInInspector] public float Range;
			[SceneIconElementSelecter] public SerializedGuid SceneIcon;
			public Vector2 Range2;
			public int ModifyValue;
			public I18nText ReasonI18n;
			public I18nText InfoI18n;
		}
	}
}
