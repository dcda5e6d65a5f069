/*
 * Keeps one teaching pipeline per student source, holding them in a list for iteration and in a
 * dictionary keyed by source that the add, remove and change methods keep in step. Each frame the
 * update checks one pipeline in turn and raises or clears that pipeline's red point depending on
 * whether it reports an error. Saving writes the whole list as JSON along with the unlock flag and
 * archive version. Loading rebuilds the list, drops null entries, re-indexes the dictionary and
 * restores the unlock state. Archives older than version 1 that were still locked take their
 * unlock state from a technology research check.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.VersionNs;
using Newtonsoft.Json;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [After(typeof(CharacterModule))]
    [After(typeof(OrganizationModule))]
    public class TeachingPipelineModule : Module<TeachingPipelineModule>, IArchiveableModule, IUpdatable
    {
        public GameFunction TeachingPipeline { get; } = new();
        public Action<TeachingPipeline, int> onSetClass;
        public Action onPipelineComplete;

        /// <summary>
        /// Enforces at most one pipeline per source; a pipeline whose source was cleared has no
        /// entry here.
        /// </summary>
        [HideInInspector] public readonly Dictionary<StudentSourceInstance, TeachingPipeline> pipelineDict = new();

        public readonly Dictionary<Class, List<TeachingPipeline>> classDict = new();
        public readonly List<TeachingPipeline> pipelines = new();

        private TeachingPipelineArchiveVersionHolder archiveVersionHolder = new TeachingPipelineArchiveVersionHolder();

        protected override void OnLoad()
        {
            base.OnLoad();

            TeachingPipeline.SetUnlockHandle(() =>
            {
                RedPointHelper.AddUnqiueRedPointPrompt(RedPointManager.Instance, "Schedule.Class.UnlockPipeline");
            });
        }

        public TeachingPipeline AddPipeline(StudentSourceInstance studentSource)
        {
            // Returns null when the source is missing or already owns a pipeline, so callers must
            // check the result.
            if (studentSource == null || pipelineDict.ContainsKey(studentSource))
            {
                return null;
            }

            var newPipeline = pipelineDict[studentSource] = new TeachingPipeline(studentSource);
            pipelines.Add(newPipeline);

            return newPipeline;
        }

        public void RemovePipeline(TeachingPipeline pipeline)
        {
            if (pipeline == null)
            {
                return;
            }

            pipeline.Destroy();

            // A pipeline left without a source by ChangeStudentSource has no dictionary key to
            // drop.
            if (pipeline.studentSource != null)
            {
                pipelineDict.Remove(pipeline.studentSource);
            }

            pipelines.Remove(pipeline);
        }
        
        /// <param name="studentSource">null为退课</param>
        /// <returns>操作是否成功</returns>
        public bool ChangeStudentSource(TeachingPipeline pipeline, StudentSourceInstance studentSource)
        {
            if (pipeline == null)
            {
                return false;
            }

            // TryAdd fails when the source is already mapped, even to this same pipeline; the
            // pipeline is then unenrolled instead. For example, passing pipeline A's own source
            // back to A leaves A with no source.
            if (studentSource != null && !pipelineDict.TryAdd(studentSource, pipeline))
            {
                studentSource = null;
            }

            // The old key is removed after the new one is added.
            if (pipeline.studentSource != null)
            {
                pipelineDict.Remove(pipeline.studentSource);
            }

            pipeline.ChangeStudentSource(studentSource);

            return true;
        }

        void IUpdatable.OnUpdate(float dt)
        {
            if (pipelines.Count == 0)
            {
                return;
            }

            // Round-robin by frame count: with 3 pipelines, frame 7 checks index 1, so each
            // pipeline is checked once every 3 frames.
            var pipeline = pipelines[Time.frameCount % pipelines.Count];

            if (pipeline.IsError(out var errorInfo, out var errorType))
            {
                RedPointHelper.AddUnqiueRedPointImportant(RedPointManager.Instance, pipeline.redPointName);
            }
            else
            {
                RedPointManager.Instance.ClearAllRedPoint(pipeline.redPointName);
            }
        }

        #region IArchiveableModule

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<TeachingPipelineModuleArchiveData>();
            if (archiveData == null) return;

            archiveData.Version = archiveVersionHolder.LatestVersion;
            archiveData.IsUnlockTeachingPipeline = TeachingPipeline.IsUnlock;

            // Only the list is stored; the dictionary is rebuilt from it on load.
            archiveData.pipelineData = JsonConvert.SerializeObject(pipelines);
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<TeachingPipelineModuleArchiveData>();
            if (archiveData == null) return;

            // Both are cleared first because PopulateObject adds into the existing list rather
            // than replacing it.
            pipelines.Clear();
            pipelineDict.Clear();

            if (!string.IsNullOrWhiteSpace(archiveData.pipelineData))
            {
                JsonConvert.PopulateObject(archiveData.pipelineData, pipelines);
            }

            // Null entries are dropped so the re-indexing loop and later per-frame checks never
            // dereference null.
            pipelines.RemoveAll(p => p == null);
            foreach (var loadedPipeline in pipelines)
            {
                if (loadedPipeline.studentSource != null)
                {
                    // If two loaded pipelines share a source, the first keeps the dictionary
                    // entry.
                    pipelineDict.TryAdd(loadedPipeline.studentSource, loadedPipeline);
                }
            }
            TeachingPipeline.SetDefaultState(archiveData.IsUnlockTeachingPipeline, true);

            // Archives already at the latest version need no upgrade.
            if (!VersionHolderHelper.UpgradeRequired(archiveVersionHolder, archiveData.Version))
            {
                return;
            }

            // Only archives older than Version1 that are still locked are unlocked here, based on
            // whether that technology is researched.
            if (VersionHolderHelper.UpgradeRequired(archiveVersionHolder, archiveData.Version, archiveVersionHolder.Version1)
                && !TeachingPipeline.IsUnlock)
            {
                TeachingPipeline.SetDefaultState(
                    Module<TechnologyModule>.Instance.CheckIsResearched(4793847501611011747), true);
            }
        }

        [Serializable]
        [ArchiveDataIdentity("TeachingPipelineModuleArchiveData")]
        public class TeachingPipelineModuleArchiveData : ArchiveData
        {
            public bool IsUnlockTeachingPipeline;
            public string pipelineData;
        }

        /// <summary>
        /// New saves are stamped with Version1; Version0 is the oldest version still accepted.
        /// </summary>
        public class TeachingPipelineArchiveVersionHolder : IArchiveVersionHolder, IVersionHolder
        {
            public readonly ulong Version0 = 0;
            public ulong CompatibleVersion => Version0;
            public readonly ulong Version1 = 1;
            public ulong LatestVersion => Version1;
        }

        #endregion
    }
}
