/*
 * Picks ambient dialogue lines for characters from a pool of timed talk blocks. On load the pool
 * is filled from the config's default blocks, and facility-condition blocks are indexed by
 * facility name. Every update ages each pool entry, dropping it once its duration is reached and
 * otherwise refreshing a dynamic weight. GetTalkContent filters the pool by job and, for local
 * blocks, by distance to the entry's target. It then takes one random dialogue per surviving block
 * and makes a weighted draw across them. Game events add or remove blocks at runtime.
 */
using FrameworkNs;
using FrameworkNs.Serializtion;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.TalkNs;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ProjectSchoolNs
{
	public class TalkModule : Module<TalkModule>, IUpdatable, IDrawGizmos
	{
		[Serializable]
		public class TalkBlock
		{
			public string keyName;
			public CharacterJobType jobMask;
			public DialogueConfig[] config;
			public float duration;
			public AnimationCurve weightByDuration;
			public int staticWeight;
			
			public bool isLocalTalk;
			public float range;
		}

        /// <summary>
        /// Scratch buffer reused across calls, cleared at the start of each GetTalkContent.
        /// </summary>
        private readonly List<ValueTuple<float, DialogueConfig>> probabilityList = new List<ValueTuple<float, DialogueConfig>>(16);
        public List<TalkInstance> TalkPool;
		public Dictionary<String, TalkBlock> facilityConditionTalk = null;
        protected override void OnLoad()
		{
			base.OnLoad();
			TalkModuleConfig moduleConfig = GetConfig<TalkModuleConfig>();
			TalkPool = new List<TalkInstance>();
            foreach (ProbabilityItem<TalkBlock> talkInstance in moduleConfig.DefaultTalkBlocks)
            {
				TalkPool.Add(new TalkInstance(talkInstance.Value.keyName, talkInstance.Value));
            }
			// Dictionary.Add throws on a duplicate facility name, which stops the rest of OnLoad.
			facilityConditionTalk = new Dictionary<string, TalkBlock>(moduleConfig.FacilityConditionTalkBlocks.Length);
            foreach (var (facilityName, talkBlockConfig) in moduleConfig.FacilityConditionTalkBlocks)
            {
	            facilityConditionTalk.Add(facilityName, talkBlockConfig);
            }
		}
		
		protected override void OnUnload()
		{
			TalkPool.Clear();
			TalkPool = null;
			facilityConditionTalk.Clear();
			facilityConditionTalk = null;
			base.OnUnload();
		}
		
		/// <summary>
		/// Either argument may be null to skip that filter. Returns null when the weighted draw
		/// yields a negative index.
		/// </summary>
		public DialogueConfig GetTalkContent(CharacterJobType? jobMask, Vector3? pos)
		{
			probabilityList.Clear();
			if (TalkPool.Count > 0)
			{
				for (int i = 0;i < TalkPool.Count;++i)
				{
					var t = TalkPool[i];
					CheckTalk(jobMask, pos, t, probabilityList);
				}
			}
			var index = ProbabilityTool.ProbabilityRandom(probabilityList);
			if (index < 0) return null;
			return probabilityList[index].Item2;
		}
		
		private void CheckTalk(CharacterJobType? jobMask, Vector3? pos, TalkInstance current, List<ValueTuple<float, DialogueConfig>> totalList)
        {
	        // Blocks without dialogue entries never enter the draw.
	        if (current.Block.config == null || current.Block.config.Length <= 0) return;
	        // A block with jobMask 0 accepts every job; otherwise a block sharing no job with the
	        // request (an intersection equal to all, which is 0) is skipped.
	        if (jobMask != null
	            && current.Block.jobMask != 0
	            && (current.Block.jobMask & jobMask) == CharacterJobType.all)
				return;
	        // A local block needs a target that is within range of pos. When pos is null, this
	        // distance test is skipped entirely.
	        if (pos != null && current.Block.isLocalTalk && (current.Target == null || Vector3.Distance(pos.Value, current.Target.GetPosition()) > current.Block.range)) return;
	        // Each block contributes a single randomly chosen dialogue, weighted by the instance's
	        // current Weight rather than per dialogue.
	        var index = UnityEngine.Random.Range(0, current.Block.config.Length);
	        var config = current.Block.config[index];
	        totalList.Add(new (current.Weight, config));
        }

        public void OnUpdate(float dt)
		{
			for (int i = TalkPool.Count - 1; i >= 0; --i)
			{
				var target = TalkPool[i];
				target.CurretDuration += dt;
				// An entry expires on the update where its accumulated time reaches duration; with
				// duration 30, it is removed once CurretDuration hits 30.
				if (target.CurretDuration >= target.Block.duration)
				{
					TalkPool.RemoveAt(i);
				}
				else if (target.IsDynamicWeight) target.UpdateWeight();
			}
		}
		
		public void AddTalkBlockFuncation(TalkBlock config, string key = "", I_FollowableTarget target = null)
		{
			if (string.IsNullOrEmpty(key)) key = config.keyName;
			// An empty or null key falls back to the block's own keyName.
			Module<TalkModule>.Instance.TalkPool.Add(new TalkInstance(key, config, target));
		}
		
		public void AddTalkBlockFuncation(TalkInstance instance)
		{
			Module<TalkModule>.Instance.TalkPool.Add(instance);
		}

		public void RemoveTalkBlockFuncation(TalkBlock config)
		{
			for (int i = TalkPool.Count - 1; i >= 0; --i)
			{
				if (TalkPool[i].Block == config)
				{
					TalkPool.RemoveAt(i);
				}
			}
		}
		
		public void RemoveTalkBlockFuncation(TalkInstance instance)
		{
			TalkPool?.Remove(instance);
		}
		
		public void RemoveTalkBlockFuncation(string key)
		{
			for (int i = TalkPool.Count - 1; i >= 0; --i)
			{
				// Substring match: a key "shop" removes any entry whose key contains "shop", and
				// an empty key removes every entry. The RemoveTalkBlock event uses exact matching
				// instead.
				if (TalkPool[i].KeyName.Contains(key))
				{
					TalkPool.RemoveAt(i);
				}
			}
		}
		
		public class AddTalkBlock : RevertableGameEvent
		{
			public TalkBlock config;
			public override bool showInConclusion => false;

			public override void Invoke()
			{
				Module<TalkModule>.Instance.AddTalkBlockFuncation(config);
			}

			/// <summary>
			/// Removes every pool entry that references this block object, including entries added
			/// by other callers with the same block.
			/// </summary>
			public override void Revert()
			{
				Module<TalkModule>.Instance.RemoveTalkBlockFuncation(config);
			}
			
		}
		
		public class RemoveTalkBlock : GameEvent
		{
			public string keyName;
			public override bool showInConclusion => false;

			public override void Invoke()
			{
				// Exact key match, walked backwards so RemoveAt does not skip entries.
				for (int i = Module<TalkModule>.Instance.TalkPool.Count - 1;i >= 0;--i)
				{
					if (Module<TalkModule>.Instance.TalkPool[i].KeyName == keyName)
						Module<TalkModule>.Instance.TalkPool.RemoveAt(i);
				}
			}
		}
	}
}
