/*
 * Abstract base that lets serialized scriptable objects act as timeline clip assets; each subclass
 * supplies CreatePlayable.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;

namespace ProjectSchoolNs.ScheduleNs
{
    public abstract class SSPlayableAsset : SerializedScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        /// <summary>
        /// Get-only with no initializer, so it returns 0 unless overridden; outputs likewise
        /// returns null.
        /// </summary>
        public virtual double duration { get; }

        public virtual IEnumerable<PlayableBinding> outputs { get; }
    }
}
