/*
 * Keeps the registry of student source configs and instances and drives the active sources. On
 * load it indexes configs by id and subscribes to the time module's day start. It then sets the
 * "no active source" red point and overwrites each config's first-level totalCount from a
 * platform-specific global table. Each update advances recruiting on the active list, and each
 * game day calls OnDayStart on every instance in studentSourceInstanceDict. Stake changes are
 * relayed to listeners through NotifyStakeChanged.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.Serialization;
using ProjectSchoolNs.UtilitiesNs;
using System;

namespace ProjectSchoolNs
{
	public class StudentSourcesModule : FrameworkNs.Module<StudentSourcesModule>, FrameworkNs.IUpdatable
	{
		/// <summary>
		/// Only sources in this list receive UpdateRecruiting, and its count decides the red point
		/// in OnActiveStudentSourceChange.
		/// </summary>
		public readonly List<StudentSourceInstance> activeStudentSources = new List<StudentSourceInstance>();
		/// <summary>
		/// Instances keyed by id. Every entry gets OnDayStart each game day, and TeachingPipeline
		/// looks its source up here when restoring a saved id.
		/// </summary>
		public readonly Dictionary<long, StudentSourceInstance> studentSourceInstanceDict = new Dictionary<long, StudentSourceInstance>();
		public readonly Dictionary<long, StudentSourceInstance> deserializedStudentSources = new Dictionary<long, StudentSourceInstance>();

		/// <summary>
		/// id至config反查
		/// </summary>
		public readonly Dictionary<long,StudentSourceConfigV2> studentSourceConfigDict = new Dictionary<long, StudentSourceConfigV2>();
		public readonly Dictionary<StudentSourceConfigV2, StudentSourceInstance> studentSourceConfigToInstance = new Dictionary<StudentSourceConfigV2, StudentSourceInstance>();


		public StudentSourceInstance localStudentSource;

		public event Action<ProjectSchoolNs.StudentSourceInstance, ProjectSchoolNs.StudentSourceInstance.Investor, float, float> OnStakeChanged;
		public Action<StudentSourceInstance> onRegisterStudentSource;

		private StudentSourcesModuleConfig config;

		protected override void OnLoad()
		{
			base.OnLoad();
			Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
			config = GetConfig<StudentSourcesModuleConfig>();
			foreach (var item in config.StudentSourceConfigs)
			{
				// On a duplicate id the first config is kept and the later one is only logged.
				if (!studentSourceConfigDict.TryAdd(item.id, item))
				{
					Debug.LogError($"生源点 id 重复：{item.id} {item.name}", item);
				}
			}
			OnActiveStudentSourceChange();
			// Must run after the dictionary is filled, because RewriteData only touches ids
			// already present in studentSourceConfigDict.
			RewriteData();
		}

		public void RewriteData()
		{
			List<StudentSourceGlobalConfig.StudentSourcetABLEelement> list = null;
			if (PlatformUtil.IsPlatform(RuntimePlatform.Switch))
			{
				list = StudentSourceGlobalConfig.instance.nsData;
			}
			else
			{
				list = StudentSourceGlobalConfig.instance.pcData;
			}

            foreach (var item in list)
            {
                // Rows whose id text does not parse as a long, or that have no matching config,
                // are skipped. A match overwrites levels[0] only, so each matched config needs at
                // least one level.
                if (long.TryParse(item.id, out var id) && studentSourceConfigDict.ContainsKey(id))
                {
					studentSourceConfigDict[id].levels[0].totalCount = item.totalCount;
                }
            }
		}

		public void OnUpdate(float dt)
		{
			// A zero or negative dt, such as while paused, skips recruiting entirely.
			if (dt <= 0) return;
			// Walks backwards so that a source removing itself from the list during
			// UpdateRecruiting does not cause the next one to be skipped.
			for (int i = activeStudentSources.Count - 1; i >= 0; i--)
			{
				activeStudentSources[i].UpdateRecruiting(dt);
			}
		}

		protected override void OnUnload()
		{
			Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
			base.OnUnload();
		}

		private void OnGameDayStart(int day)
		{
			// An exception from one instance is logged, and the remaining instances miss
			// OnDayStart for that day.
			try
			{
				foreach (var item in studentSourceInstanceDict.Values)
				{
					item.OnDayStart();
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public void AddActiveStudentSource(StudentSourceInstance source)
		{
			// A duplicate is rejected with a log, and the red point is not re-evaluated.
			if (activeStudentSources.Contains(source)) { Debug.LogError("重复添加生源"); return; }
			activeStudentSources.Add(source);
			OnActiveStudentSourceChange();
		}

		public void RemoveActiveStudentSource(StudentSourceInstance source)
		{
			activeStudentSources.Remove(source);
			OnActiveStudentSourceChange();
		}

		private void OnActiveStudentSourceChange()
		{
			// The red point is flagged while no source is active and cleared as soon as any source
			// is.
			if (activeStudentSources.Count == 0)
			{
				RedPointHelper.AddUnqiueRedPointImportant(Singleton<RedPointManager>.Instance, "RecruitPanel.NewStudentPanel.NASS");
			}
			else
			{
				Singleton<RedPointManager>.Instance.ClearAllRedPoint("RecruitPanel.NewStudentPanel.NASS");
			}
		}

		public void NotifyStakeChanged(StudentSourceInstance studentSourceInstance, StudentSourceInstance.Investor localInvestor, float oldStake, float newStake)
		{
			OnStakeChanged?.Invoke(studentSourceInstance, localInvestor, oldStake, newStake);
		}
	}
}
