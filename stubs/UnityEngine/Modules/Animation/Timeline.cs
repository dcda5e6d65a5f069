// Stand-in for the Unity engine: UnityEngine.Timeline (timeline, tracks, clips, markers and the track attributes), played by PlayableDirector.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags] public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, AutoScale = 40, All = -1 }

    public interface ITimelineClipAsset { ClipCaps clipCaps { get; } }

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
        void Initialize(TrackAsset parent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public Color color { get; }
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public readonly bool allowAutoCreate;
        public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate = true) { inspectedType = clipClass; this.allowAutoCreate = allowAutoCreate; }
    }

    public enum TrackBindingFlags { None = 0, AllowCreateComponent = 1, All = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public readonly TrackBindingFlags flags;
        public TrackBindingTypeAttribute(Type type, TrackBindingFlags flags = TrackBindingFlags.All) { this.type = type; this.flags = flags; }
    }

    /// <summary>A clip on a track: its asset and where it sits in time.</summary>
    [Serializable]
    public class TimelineClip
    {
        [SerializeField] private double m_Start;
        [SerializeField] private double m_Duration;
        [SerializeField] private double m_ClipIn;
        [SerializeField] private double m_TimeScale = 1;
        [SerializeField] private Object m_Asset;
        [SerializeField] private string m_DisplayName;
        [NonSerialized] internal TrackAsset m_ParentTrack;

        public double start { get => m_Start; set => m_Start = value; }
        public double duration { get => m_Duration; set => m_Duration = value; }
        public double end => m_Start + m_Duration;
        public double clipIn { get => m_ClipIn; set => m_ClipIn = value; }
        public double timeScale { get => m_TimeScale; set => m_TimeScale = value; }
        public Object asset { get => m_Asset; set => m_Asset = value; }
        public string displayName { get => m_DisplayName; set => m_DisplayName = value; }
        public TrackAsset parentTrack => m_ParentTrack;
        public TrackAsset GetParentTrack() => m_ParentTrack;
        public ClipCaps clipCaps => m_Asset is ITimelineClipAsset a ? a.clipCaps : ClipCaps.None;
        public double ToLocalTime(double time) => (time - m_Start) * m_TimeScale + m_ClipIn;
        public override string ToString() => $"{m_DisplayName} [{m_Start}, {end}]";
    }

    [Serializable]
    public abstract class Marker : ScriptableObject, IMarker
    {
        [SerializeField] private double m_Time;
        public TrackAsset parent { get; private set; }
        public double time { get => m_Time; set => m_Time = value; }
        void IMarker.Initialize(TrackAsset parent) { this.parent = parent; OnInitialize(parent); }
        public virtual void OnInitialize(TrackAsset aPent) { }
    }

    /// <summary>A track of clips and markers, possibly with child tracks.</summary>
    [Serializable]
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] protected internal List<TimelineClip> m_Clips = new List<TimelineClip>();
        [SerializeField] private List<ScriptableObject> m_Markers = new List<ScriptableObject>();
        [SerializeField] private List<TrackAsset> m_Children = new List<TrackAsset>();
        [SerializeField] private bool m_Muted;
        [SerializeField] private bool m_Locked;
        [NonSerialized] internal PlayableAsset m_Parent;

        public bool muted { get => m_Muted; set => m_Muted = value; }
        public bool locked { get => m_Locked; set => m_Locked = value; }
        public PlayableAsset parent => m_Parent;
        public TimelineAsset timelineAsset { get { PlayableAsset p = this; while (p is TrackAsset t) p = t.m_Parent; return p as TimelineAsset; } }
        public bool hasClips => m_Clips.Count > 0;
        public bool isEmpty => m_Clips.Count == 0 && m_Markers.Count == 0;
        public bool isSubTrack => m_Parent is TrackAsset;
        public double start => m_Clips.Count == 0 ? 0 : m_Clips.ConvertAll(c => c.start).Aggregate(double.MaxValue, Math.Min);
        public double end { get { double e = 0; foreach (var c in m_Clips) e = Math.Max(e, c.end); foreach (var m in GetMarkers()) e = Math.Max(e, m.time); return e; } }
        public override double duration => end;
        public int markerCount => m_Markers.Count;

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                var a = (TrackBindingTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TrackBindingTypeAttribute));
                yield return new PlayableBinding { streamName = name, sourceObject = this, outputTargetType = a?.type };
            }
        }

        public IEnumerable<TimelineClip> GetClips()
        {
            foreach (var c in m_Clips) c.m_ParentTrack = this;
            return m_Clips.ToArray();
        }

        public IEnumerable<TrackAsset> GetChildTracks()
        {
            foreach (var t in m_Children) if (t != null) t.m_Parent = this;
            return m_Children.FindAll(t => t != null);
        }

        public IEnumerable<IMarker> GetMarkers()
        {
            var r = new List<IMarker>();
            foreach (var m in m_Markers) if (m is IMarker im) { im.Initialize(this); r.Add(im); }
            return r;
        }
        public IMarker GetMarker(int idx) => (IMarker)m_Markers[idx];

        /// <summary>The playable of a track with no own clip playable: an empty mixer.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Create(graph);

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        /// <summary>A clip's playable: the clip asset's own by default.</summary>
        protected virtual Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip)
            => clip.asset is IPlayableAsset a ? a.CreatePlayable(graph, gameObject) : Playable.Null;

        internal Playable CreateClipPlayable(PlayableGraph graph, GameObject go, TimelineClip clip) { clip.m_ParentTrack = this; return CreatePlayable(graph, go, clip); }
    }

    [Serializable]
    public class MarkerTrack : TrackAsset { }

    [Serializable]
    public class GroupTrack : TrackAsset { }

    /// <summary>
    /// TimelinePlayable has an empty behaviour here. In Unity, it activates and deactivates the
    /// timeline's clips as time passes; in this stub, PlayableDirector.Process does that instead.
    /// </summary>
    public class TimelinePlayable : PlayableBehaviour { }

    /// <summary>The tracks of a timeline; its duration reaches the last clip or marker unless fixed.</summary>
    [Serializable]
    public class TimelineAsset : PlayableAsset, ITimelineClipAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }

        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();
        [SerializeField] private MarkerTrack m_MarkerTrack;
        [SerializeField] private double m_FixedDuration;
        [SerializeField] private DurationMode m_DurationMode;
        [SerializeField] private double m_FrameRate = 60;

        public DurationMode durationMode { get => m_DurationMode; set => m_DurationMode = value; }
        public double fixedDuration { get => m_FixedDuration; set => m_FixedDuration = value; }
        public double frameRate { get => m_FrameRate; set => m_FrameRate = value; }
        public MarkerTrack markerTrack => m_MarkerTrack;
        public ClipCaps clipCaps => ClipCaps.All;

        public override double duration
        {
            get
            {
                if (m_DurationMode == DurationMode.FixedLength) return m_FixedDuration;
                double d = 0;
                foreach (var t in GetOutputTracks()) d = Math.Max(d, t.end);
                if (m_MarkerTrack != null) d = Math.Max(d, m_MarkerTrack.end);
                return d;
            }
        }

        public int rootTrackCount => m_Tracks.Count;
        public TrackAsset GetRootTrack(int index) { var t = m_Tracks[index]; if (t != null) t.m_Parent = this; return t; }
        public IEnumerable<TrackAsset> GetRootTracks() { foreach (var t in m_Tracks) if (t != null) t.m_Parent = this; return m_Tracks.FindAll(t => t != null); }

        /// <summary>Every track that plays, group tracks opened, in order.</summary>
        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            var r = new List<TrackAsset>();
            void Add(TrackAsset t) { if (!(t is GroupTrack)) r.Add(t); foreach (var c in t.GetChildTracks()) Add(c); }
            foreach (var t in GetRootTracks()) Add(t);
            return r;
        }
        public int outputTrackCount => ((List<TrackAsset>)GetOutputTracks()).Count;
        public TrackAsset GetOutputTrack(int index) => ((List<TrackAsset>)GetOutputTracks())[index];

        public override IEnumerable<PlayableBinding> outputs { get { foreach (var t in GetOutputTracks()) foreach (var o in t.outputs) yield return o; } }

        /// <summary>
        /// This returns a bare TimelinePlayable with no inputs. Unity builds the whole timeline
        /// graph here, with track mixers, clip playables and outputs. In this stub, that work is
        /// left to PlayableDirector.RebuildGraph and Process.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => ScriptPlayable<TimelinePlayable>.Create(graph);
    }
}
