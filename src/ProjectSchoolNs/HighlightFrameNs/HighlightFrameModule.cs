/*
 * Shows guided highlight frames over scene objects that are looked up by alias.
 * HighlightFrameModule keeps the live HighlightFrameGroup objects. Each time SceneObjectLibrary
 * reports an alias change, it re-evaluates every group and drops the completed ones. A group takes
 * an ordered list of steps and shows one frame for the furthest step whose alias resolves to an
 * active object with an IHighlightFrameTarget. When that frame is cleaned, the group finishes if
 * the step was the last one, and otherwise searches again. HighlightUtility is a separate static
 * two-way map between frames and targets; it raises OnHighlightTargetChanged when a mapping
 * changes.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.UINs;
using System.Collections.Generic;
using UnityEngine;


namespace ProjectSchoolNs.HighlightFrameNs
{
    public class HighlightFrameModule : Module<HighlightFrameModule>
    {
        /// <summary>
        /// Groups stay here until they report IsCompleted during an alias change, or until the
        /// module unloads.
        /// </summary>
        List<HighlightFrameGroup> hightLightFrameGroups = new List<HighlightFrameGroup>();

        protected override void OnStart()
        {
            base.OnStart();

            // Subscribed here and unsubscribed in OnStop, so the two calls must stay paired.
            SceneObjectLibrary.Instance.OnAliasEntitiesChanged += OnAliasEntitiesChanged;
        }

        protected override void OnStop()
        {
            SceneObjectLibrary.Instance.OnAliasEntitiesChanged -= OnAliasEntitiesChanged;
            base.OnStop();
        }

        protected override void OnUnload()
        {
            foreach (var hightlightFrame in hightLightFrameGroups)
            {
                // Released as non-user, so the groups do not raise their OnClean events during
                // unload.
                hightlightFrame.Release(false);
            }

            hightLightFrameGroups.Clear();

            base.OnUnload();
        }
        /// <summary>
        /// Returns null for null or empty steps. Otherwise it registers the group and runs Update
        /// once, so a frame appears right away if a target already exists, without waiting for an
        /// alias change.
        /// </summary>
        public HighlightFrameGroup CreateGroup(HightlightFrameStep[] steps)
        {
            if (steps == null || steps.Length == 0) return null;

            HighlightFrameGroup hightlightFrame = new HighlightFrameGroup();
            hightlightFrame.Init(steps);
            hightLightFrameGroups.Add(hightlightFrame);
            hightlightFrame.Update();

            return hightlightFrame;
        }
        public HighlightFrame AddHightlightFrame(string AliasEntities,GameObject text)
        {
            // Takes a "HeightLightFrame" instance on the middle UI layer with no parent and hands
            // it the alias and the content object it should show.
            HighlightFrame highlightFrame = ObjectTable.GetUIDataInstanceComponment<HighlightFrame>("HeightLightFrame", UILayer.MiddleUI, null);
            highlightFrame.SetData(AliasEntities,text);
            return highlightFrame;
        }
        public HighlightFrame AddHightlightFrame(string AliasEntities, I18nText text, Sprite icon)
        {
            // Builds a text-and-icon cell, then routes its GameObject through the other overload.
            var textComponment = ObjectTable.GetUIDataInstanceComponment<ValueElementCell>("HeightLightFrameIconTextData", UILayer.MiddleUI, null);
            textComponment.SetData(text, icon, default, default, default);
            return AddHightlightFrame(AliasEntities, textComponment.gameObject);
        }

        private void OnAliasEntitiesChanged()
        {
            // Walks backwards so that RemoveAt does not shift an unvisited group into the current
            // index.
            for (int i = hightLightFrameGroups.Count - 1; i >= 0; i--)
            {
                var hightlightFrame = hightLightFrameGroups[i];
                hightlightFrame.Update();

                if (hightlightFrame.IsCompleted)
                {
                    hightLightFrameGroups.RemoveAt(i);
                }
            }
        }
    }

    [System.Serializable]
    public class HightlightFrameStep
    {
        public string Alias;

        [Multiline(5)]
        public I18nText TextI18n;
        public Sprite Icon;
    }


    public class HighlightFrameGroup : IHighlightFrameView
    {
        /// <summary>
        /// Once set, Update and OnViewClean do nothing and a second Release returns early.
        /// </summary>
        bool isRelease = false;

        HightlightFrameStep[] steps;

        public HighlightFrame currentFrame { get; private set; }

        /// <summary>
        /// Index of the step being shown, or -1 when no step has a target.
        /// </summary>
        int stepIndex;

        IHighlightFrameTarget target;

        public event System.Action OnClean;
        public bool IsCompleted { get; private set; }

        public void Init(HightlightFrameStep[] steps)
        {
            this.steps = steps;
        }

        public void Update()
        {
            if (isRelease) return;

            stepIndex = -1;
            IHighlightFrameTarget target = null;

            // Searches from the last step down, so the furthest reachable step wins. With three
            // steps where the aliases of steps 0 and 2 both resolve, stepIndex becomes 2.
            for (int i = steps.Length - 1; i >= 0; i--)
            {
                var step = steps[i];
                if (SceneObjectLibrary.ChackHaveAliasEntities(step.Alias))
                {
                    var alias = SceneObjectLibrary.GetAliasEntities(step.Alias);
                    foreach (var aliasEntity in alias)
                    {
                        // Destroyed and inactive objects are skipped. The first remaining object
                        // that has an IHighlightFrameTarget component is used.
                        if (aliasEntity == null) continue;
                        if (aliasEntity.activeInHierarchy == false) continue;
                        if (aliasEntity.TryGetComponent<IHighlightFrameTarget>(out target))
                        {
                            stepIndex = i;
                            break;
                        }
                    }
                    if (stepIndex != -1) break;
                }
            }

            // The frame is kept when the chosen target has not changed, and this includes the case
            // where both old and new are null.
            if (this.target == target) return;
            this.target = target;

            // The old frame is released as non-user before it is replaced, so its release does not
            // count as the user closing it.
            currentFrame?.Release(false);
            currentFrame = null;

            if (target == null) return;
            // stepIndex is valid here because target is only non-null when the search set it.
            var currentStep = steps[stepIndex];

            currentFrame = Module<HighlightFrameModule>.Instance.AddHightlightFrame(currentStep.Alias, currentStep.TextI18n, currentStep.Icon);
            // The group moves on when this frame reports that it was cleaned.
            currentFrame.OnClean += OnViewClean;

        }

        /// <summary>
        /// Clears target so that the next Update treats any found target as new. If the shown step
        /// is the last one (index 2 of 3), the group ends as a user release; otherwise Update picks
        /// the furthest reachable step again.
        /// </summary>
        void OnViewClean()
        {
            if (isRelease) return;
            target = null;
            if (stepIndex >= steps.Length - 1)
            {
                Release(true);
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// isUserRelease is passed on to the frame and decides whether OnClean fires. IsCompleted
        /// is set either way, so the module drops the group at the next alias change.
        /// </summary>
        public void Release(bool isUserRelease)
        {
            if (isRelease) return;

            isRelease = true;

            currentFrame?.Release(isUserRelease);
            currentFrame = null;

            if (isUserRelease)
            {
                OnClean?.Invoke();
            }

            IsCompleted = true;
        }

        public override string ToString()
        {
            return $"HighlightFrameGroup {stepIndex}/{steps.Length} {isRelease} {IsCompleted}";
        }
    }

    public static class HighlightUtility
    {
        /// <summary>
        /// Two mirrored maps. ViewTargetDict can hold a null target after SetTarget(frame, null),
        /// while targetViewDict only receives non-null keys.
        /// </summary>
        static Dictionary<HighlightFrame, IHighlightFrameTarget> ViewTargetDict = new Dictionary<HighlightFrame, IHighlightFrameTarget>();
        static Dictionary<IHighlightFrameTarget, HighlightFrame> targetViewDict = new Dictionary<IHighlightFrameTarget, HighlightFrame>();
        public static event System.Action OnHighlightTargetChanged;

        public static void SetTarget(HighlightFrame highlightFrameView, IHighlightFrameTarget highlightFrameTarget)
        {

            // Returns without raising the event when the frame already points at the same non-null
            // target. Otherwise the old target's reverse entry is removed before the new mapping
            // is written.
            if (ViewTargetDict.TryGetValue(highlightFrameView, out var lastTarget))
            {
                if (highlightFrameTarget != null && lastTarget == highlightFrameTarget)
                    return;

                if (lastTarget != null)
                {
                    targetViewDict.Remove(lastTarget);
                }
            }

            ViewTargetDict[highlightFrameView] = highlightFrameTarget;



            if (highlightFrameTarget != null)
            {
                targetViewDict[highlightFrameTarget] = highlightFrameView;
            }

            // Raised on every change, including clearing a frame's target to null.
            OnHighlightTargetChanged?.Invoke();
        }

        /// <summary>
        /// Removes all subscribers first, so, unlike CleanAll, no change event is raised. Frames
        /// are released as non-user.
        /// </summary>
        public static void Clean()
        {
            OnHighlightTargetChanged = null;
            foreach (var pair in ViewTargetDict)
            {
                pair.Deconstruct(out var highlightFrameView, out var highlightFrameTarget);
                highlightFrameView?.Release(false);
            }
            ViewTargetDict.Clear();
            targetViewDict.Clear();
        }

        /// <summary>
        /// Keeps the subscribers and notifies them once, after every frame is released and both
        /// maps are emptied.
        /// </summary>
        public static void CleanAll()
        {
            foreach (var pair in ViewTargetDict)
            {
                pair.Deconstruct(out var highlightFrameView, out var highlightFrameTarget);
                highlightFrameView?.Release(false);
            }
            ViewTargetDict.Clear();
            targetViewDict.Clear();
            OnHighlightTargetChanged?.Invoke();
        }

        public static bool IsHighlight(IHighlightFrameTarget highlightFrameTarget)
        {
            // A null target is never reported as highlighted.
            if (highlightFrameTarget == null) return false;
            return targetViewDict.ContainsKey(highlightFrameTarget);
        }

        public static void CleanHeightLightFrame(IHighlightFrameTarget highlightFrameTarget)
        {
            if (highlightFrameTarget == null) return;

            if (!targetViewDict.TryGetValue(highlightFrameTarget, out var highlightFrameView))
                return;

            // Both map entries are removed before the frame is released as a user release, so the
            // frame is already unmapped when its release runs.
            targetViewDict.Remove(highlightFrameTarget);
            ViewTargetDict.Remove(highlightFrameView);

            highlightFrameView.Release(true);
        }

        /// <summary>
        /// Extension method that does the same cleanup starting from the frame. It accepts frames
        /// whose mapped target is null.
        /// </summary>
        public static void CleanHighlightFrame(this HighlightFrame highlightFrameView)
        {
            if (highlightFrameView == null) return;

            if (!ViewTargetDict.TryGetValue(highlightFrameView, out var highlightFrameTarget))
                return;

            if (highlightFrameTarget != null)
            {
                targetViewDict.Remove(highlightFrameTarget);
            }
            ViewTargetDict.Remove(highlightFrameView);

            highlightFrameView.Release(true);

        }
    }
}
