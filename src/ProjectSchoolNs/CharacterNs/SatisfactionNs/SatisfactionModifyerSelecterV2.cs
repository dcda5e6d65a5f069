/*
 * Serializable holder of a modifier id that looks up its config on every read through the
 * satisfaction submodule, giving null when that id has no loaded asset.
 */
using System;
using FrameworkNs;
using Sirenix.OdinInspector;
using XNode;

namespace ProjectSchoolNs.CharacterNs.SatisfactionNs
{
	
	[Serializable]
	public struct SatisfactionModifyerSelecterV2
	{
		public long Id;

		public SatisfactionModifyerConfig SatisfactionModifyer
		{
			get { return Module<CharacterModule>.Instance.SatisfactionSubModule.GetSatisfactionModifyerConfig(Id); }
		}
	}
}
