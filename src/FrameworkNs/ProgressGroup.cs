/*
 * Averages stage progress: each Handle joins one group through SetGroup, reports a clamped value,
 * and the group's Progress is the mean over the handles it holds.
 */
using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// The overall progress of several stages: the average of the progress its handles report.
    /// </summary>
    public class ProgressGroup
    {
        /// <summary>
        /// The progress of one stage, from 0 to 1, counted in the group it joined.
        /// </summary>
        public class Handle
        {
            public string Name { get; }
            public float Progress { get; private set; }
            public ProgressGroup Group { get; private set; }

            public Handle(string name, float progress)
            {
                Name = name;
                Progress = progress;
            }

            /// <summary>
            /// Leaves the previous group's list before joining the new one, so the handle counts in
            /// at most one group; passing null detaches it.
            /// </summary>
            public void SetGroup(ProgressGroup group)
            {
                Group?.handles.Remove(this);
                Group = group;
                group?.handles.Add(this);
            }

            public void ReportProgress(float progress)
            {
                // Clamps into 0..1, e.g. 1.5 becomes 1 and -0.2 becomes 0.
                Progress = progress < 0 ? 0 : progress > 1 ? 1 : progress;
            }
        }

        private readonly List<Handle> handles = new List<Handle>();

        public float Progress
        {
            get
            {
                // An empty group reports 0 rather than dividing by zero.
                if (handles.Count == 0)
                {
                    return 0;
                }
                float sum = 0;
                foreach (var handle in handles)
                {
                    sum += handle.Progress;
                }
                // Each handle weighs the same, e.g. 1 and 0.5 give 0.75.
                return sum / handles.Count;
            }
        }

        public void ResetProgress()
        {
            foreach (var handle in handles)
            {
                handle.ReportProgress(0);
            }
        }
    }
}
