// Stand-in for the Unity engine: UnityEngine.Playables (playables, graphs, PlayableDirector playing a timeline over frames, notifications).
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine
{
    /// <summary>A name compared by value, as notifications carry it.</summary>
    public readonly struct PropertyName : IEquatable<PropertyName>
    {
        private readonly string m_Name;
        public PropertyName(string name) { m_Name = name ?? string.Empty; }
        public static bool IsNullOrEmpty(PropertyName prop) => string.IsNullOrEmpty(prop.m_Name);
        public bool Equals(PropertyName other) => (m_Name ?? "") == (other.m_Name ?? "");
        public override bool Equals(object obj) => obj is PropertyName p && Equals(p);
        public override int GetHashCode() => (m_Name ?? "").GetHashCode();
        public static bool operator ==(PropertyName a, PropertyName b) => a.Equals(b);
        public static bool operator !=(PropertyName a, PropertyName b) => !a.Equals(b);
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public override string ToString() => m_Name ?? string.Empty;
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }
    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
    [Flags] public enum NotificationFlags { None = 0, TriggerInEditMode = 1, Retroactive = 2, TriggerOnce = 4 }

    public struct FrameData
    {
        public enum EvaluationType { Evaluate, Playback }
        public ulong frameId { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        /// <summary>
        /// Here effectiveWeight equals weight. In Unity it also includes the weights of the
        /// playable's ancestors in the graph.
        /// </summary>
        public float effectiveWeight => weight;
        public double effectiveSpeed { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
        public bool seekOccurred { get; internal set; }
        public bool timeLooped { get; internal set; }
        public bool timeHeld { get; internal set; }
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    public interface INotification { PropertyName id { get; } }
    public interface INotificationReceiver { void OnNotify(Playable origin, INotification notification, object context); }
    public interface INotificationOptionProvider { NotificationFlags flags { get; } }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The state of one playable in a graph.</summary>
    internal sealed class PlayableNode
    {
        public PlayableGraph.GraphData graph;
        public PlayableBehaviour behaviour;
        public double time, duration = double.MaxValue, speed = 1;
        public PlayState playState = PlayState.Playing;
        public bool done, destroyed;
        public readonly List<Playable> inputs = new List<Playable>();
        public readonly List<float> weights = new List<float>();
        public readonly List<Playable> outputs = new List<Playable>();
    }

    public struct Playable : IEquatable<Playable>
    {
        internal readonly PlayableNode m_Node;
        internal Playable(PlayableNode node) { m_Node = node; }
        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            var p = graph.Add(new PlayableNode());
            p.SetInputCount(inputCount);
            return p;
        }

        public bool IsValid() => m_Node != null && !m_Node.destroyed;
        public bool IsNull() => !IsValid();
        public PlayableGraph GetGraph() => new PlayableGraph(m_Node?.graph);
        public double GetTime() => m_Node?.time ?? 0;
        public void SetTime(double value) { if (m_Node != null) m_Node.time = value; }
        public double GetDuration() => m_Node?.duration ?? 0;
        public void SetDuration(double value) { if (m_Node != null) m_Node.duration = value; }
        public double GetSpeed() => m_Node?.speed ?? 0;
        public void SetSpeed(double value) { if (m_Node != null) m_Node.speed = value; }
        public PlayState GetPlayState() => m_Node?.playState ?? PlayState.Paused;
        public void Play() { if (m_Node != null) m_Node.playState = PlayState.Playing; }
        public void Pause() { if (m_Node != null) m_Node.playState = PlayState.Paused; }
        public bool IsDone() => m_Node?.done ?? false;
        public void SetDone(bool value) { if (m_Node != null) m_Node.done = value; }
        public int GetInputCount() => m_Node?.inputs.Count ?? 0;
        public void SetInputCount(int value)
        {
            while (m_Node.inputs.Count < value) { m_Node.inputs.Add(Null); m_Node.weights.Add(0); }
            while (m_Node.inputs.Count > value) { m_Node.inputs.RemoveAt(m_Node.inputs.Count - 1); m_Node.weights.RemoveAt(m_Node.weights.Count - 1); }
        }
        public Playable GetInput(int inputPort) => m_Node.inputs[inputPort];
        public float GetInputWeight(int inputIndex) => m_Node.weights[inputIndex];
        public void SetInputWeight(int inputIndex, float weight) => m_Node.weights[inputIndex] = weight;
        public int GetOutputCount() => m_Node?.outputs.Count ?? 0;
        public Playable GetOutput(int outputPort) => m_Node.outputs[outputPort];
        /// <summary>
        /// sourceOutputIndex is ignored here. The source only gets this playable added to its
        /// outputs. In Unity, that index picks which output port of the source is connected.
        /// </summary>
        public void ConnectInput(int inputIndex, Playable sourcePlayable, int sourceOutputIndex, float weight = 0f)
        {
            if (inputIndex >= GetInputCount()) SetInputCount(inputIndex + 1);
            m_Node.inputs[inputIndex] = sourcePlayable; m_Node.weights[inputIndex] = weight;
            sourcePlayable.m_Node?.outputs.Add(this);
        }
        public int AddInput(Playable sourcePlayable, int sourceOutputIndex, float weight = 0f)
        {
            int i = GetInputCount();
            ConnectInput(i, sourcePlayable, sourceOutputIndex, weight);
            return i;
        }
        public Type GetPlayableType() => m_Node?.behaviour?.GetType();
        public void Destroy() => GetGraph().DestroyPlayable(this);

        public bool Equals(Playable other) => ReferenceEquals(m_Node, other.m_Node);
        public override bool Equals(object obj) => obj is Playable p && Equals(p);
        public override int GetHashCode() => m_Node?.GetHashCode() ?? 0;
        public static bool operator ==(Playable a, Playable b) => a.Equals(b);
        public static bool operator !=(Playable a, Playable b) => !a.Equals(b);
    }

    /// <summary>A playable driven by a PlayableBehaviour of type T.</summary>
    public struct ScriptPlayable<T> : IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        private readonly Playable m_Playable;
        private ScriptPlayable(Playable p) { m_Playable = p; }
        public static ScriptPlayable<T> Null => default;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var b = template != null && template is ICloneable c ? (T)c.Clone() : new T();
            var p = Playable.Create(graph, inputCount);
            // If T implements IPlayableBehaviour without deriving from PlayableBehaviour, the node
            // ends up with no behaviour. Such an object then gets only OnPlayableCreate, and
            // GetBehaviour returns null. Unity keeps that object as the playable's behaviour and
            // calls all its callbacks.
            p.m_Node.behaviour = b as PlayableBehaviour;
            b.OnPlayableCreate(p);
            return new ScriptPlayable<T>(p);
        }

        public T GetBehaviour() => m_Playable.m_Node?.behaviour as T;
        public bool IsValid() => m_Playable.IsValid();
        public bool IsNull() => m_Playable.IsNull();
        public PlayableGraph GetGraph() => m_Playable.GetGraph();
        public double GetTime() => m_Playable.GetTime();
        public void SetTime(double value) => m_Playable.SetTime(value);
        public double GetDuration() => m_Playable.GetDuration();
        public void SetDuration(double value) => m_Playable.SetDuration(value);
        public int GetInputCount() => m_Playable.GetInputCount();
        public Playable GetInput(int i) => m_Playable.GetInput(i);
        public float GetInputWeight(int i) => m_Playable.GetInputWeight(i);
        public void SetInputWeight(int i, float w) => m_Playable.SetInputWeight(i, w);
        public void SetInputCount(int n) => m_Playable.SetInputCount(n);
        public void ConnectInput(int inputIndex, Playable source, int sourceOutputIndex, float weight = 0f) => m_Playable.ConnectInput(inputIndex, source, sourceOutputIndex, weight);

        public static implicit operator Playable(ScriptPlayable<T> playable) => playable.m_Playable;
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.IsValid() && !(playable.m_Node.behaviour is T)) throw new InvalidCastException($"Can't cast a playable of {playable.GetPlayableType()} to {typeof(T)}");
            return new ScriptPlayable<T>(playable);
        }
        public bool Equals(ScriptPlayable<T> other) => m_Playable.Equals(other.m_Playable);
        public override bool Equals(object obj) => obj is ScriptPlayable<T> p && Equals(p);
        public override int GetHashCode() => m_Playable.GetHashCode();
    }

    public struct PlayableGraph
    {
        internal sealed class GraphData
        {
            public string name;
            public IExposedPropertyTable resolver;
            public readonly List<PlayableNode> nodes = new List<PlayableNode>();
            public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
            public bool playing, destroyed;
        }

        internal readonly GraphData m_Data;
        internal PlayableGraph(GraphData data) { m_Data = data; }

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph(new GraphData { name = name });
        internal static PlayableGraph Create(string name, IExposedPropertyTable resolver) => new PlayableGraph(new GraphData { name = name, resolver = resolver });

        internal Playable Add(PlayableNode node)
        {
            if (m_Data == null) throw new InvalidOperationException("The playable graph is invalid");
            node.graph = m_Data;
            m_Data.nodes.Add(node);
            return new Playable(node);
        }

        public bool IsValid() => m_Data != null && !m_Data.destroyed;
        public bool IsPlaying() => m_Data?.playing ?? false;
        public string GetEditorName() => m_Data?.name;
        public IExposedPropertyTable GetResolver() => m_Data?.resolver;
        public void SetResolver(IExposedPropertyTable resolver) => m_Data.resolver = resolver;
        public int GetPlayableCount() => m_Data?.nodes.Count ?? 0;
        public DirectorUpdateMode GetTimeUpdateMode() => m_Data?.updateMode ?? DirectorUpdateMode.GameTime;
        public void SetTimeUpdateMode(DirectorUpdateMode value) => m_Data.updateMode = value;

        /// <summary>
        /// Play here only sets a flag and sends OnGraphStart, and nothing evaluates the graph
        /// afterwards. In Unity, a playing graph calls PrepareFrame and ProcessFrame on its
        /// playables every frame. In this stub, those calls come only from
        /// PlayableDirector.Process.
        /// </summary>
        public void Play()
        {
            if (m_Data == null || m_Data.playing) return;
            m_Data.playing = true;
            foreach (var n in m_Data.nodes.ToArray()) n.behaviour?.OnGraphStart(new Playable(n));
        }

        public void Stop()
        {
            if (m_Data == null || !m_Data.playing) return;
            m_Data.playing = false;
            foreach (var n in m_Data.nodes.ToArray()) n.behaviour?.OnGraphStop(new Playable(n));
        }

        public void DestroyPlayable(Playable playable)
        {
            var n = playable.m_Node;
            if (n == null || n.destroyed) return;
            n.destroyed = true;
            n.behaviour?.OnPlayableDestroy(playable);
            m_Data?.nodes.Remove(n);
        }

        public void Destroy()
        {
            if (m_Data == null || m_Data.destroyed) return;
            Stop();
            foreach (var n in m_Data.nodes.ToArray()) DestroyPlayable(new Playable(n));
            m_Data.destroyed = true;
        }
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; set; }
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    [Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => 0;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    /// <summary>
    /// Plays a PlayableAsset: a TimelineAsset's clips get OnBehaviourPlay when time enters them, PrepareFrame and
    /// ProcessFrame each frame inside them and OnBehaviourPause when time leaves; markers notify the receivers on the
    /// bound object (or on this object) as time passes them. Time advances in Update by the game's frame time.
    /// </summary>
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        private sealed class ClipRun { public TimelineClip clip; public TrackAsset track; public Playable playable; public bool active; }
        private sealed class MarkerRun { public IMarker marker; public TrackAsset track; public bool fired; }

        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.None;
        [SerializeField] private DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        private Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        private readonly List<ClipRun> m_Clips = new List<ClipRun>();
        private readonly List<MarkerRun> m_Markers = new List<MarkerRun>();
        private PlayableGraph m_Graph;
        private Playable m_Root;
        private double m_Time, m_LastTime;
        private ulong m_Frame;
        private int m_Gen;
        private bool m_Started;

        public PlayableAsset playableAsset { get => m_PlayableAsset; set { if (m_PlayableAsset != value) { DestroyGraph(); state = PlayState.Paused; m_PlayableAsset = value; } } }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public DirectorWrapMode extrapolationMode { get => m_WrapMode; set => m_WrapMode = value; }
        public DirectorUpdateMode timeUpdateMode { get => m_UpdateMode; set => m_UpdateMode = value; }
        public double initialTime { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0;
        public double time { get => m_Time; set => m_Time = value; }
        public PlayableGraph playableGraph => m_Graph;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        private void Start()
        {
            if (!m_Started && m_PlayOnAwake && m_PlayableAsset != null && state != PlayState.Playing) Play();
            m_Started = true;
        }

        private void Update()
        {
            if (state != PlayState.Playing || m_UpdateMode == DirectorUpdateMode.Manual) return;
            // DSPClock mode also advances by Time.deltaTime here. Unity advances a DSPClock
            // director by the audio DSP clock.
            float dt = m_UpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            Advance(dt);
        }

        private void OnDisable() { if (state == PlayState.Playing) Pause(); }
        private void OnDestroy() => DestroyGraph();

        private void Advance(float dt)
        {
            m_Time += dt;
            double d = duration;
            if (m_Time >= d)
            {
                switch (m_WrapMode)
                {
                    case DirectorWrapMode.Loop when d > 0:
                        Process(d, dt, PlayState.Playing);
                        m_Time %= d;
                        foreach (var c in m_Clips) if (c.active) Leave(c, PlayState.Paused);
                        // Every marker is rearmed on each loop, including those whose flags hold
                        // TriggerOnce. In Unity, a TriggerOnce marker fires only once even when
                        // the timeline loops.
                        foreach (var m in m_Markers) m.fired = false;
                        m_LastTime = 0;
                        break;
                    case DirectorWrapMode.None:
                        m_Time = d;
                        Process(d, dt, PlayState.Playing);
                        Stop();
                        return;
                    default:
                        m_Time = d;
                        break;
                }
            }
            Process(m_Time, dt, PlayState.Playing);
        }

        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }

        public void Play()
        {
            if (m_PlayableAsset == null) return;
            m_Started = true;
            if (!m_Graph.IsValid()) RebuildGraph();
            if (state == PlayState.Playing) return;
            state = PlayState.Playing;
            m_Graph.Play();
            Process(m_Time, 0, PlayState.Playing);
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            foreach (var c in m_Clips) if (c.active) c.playable.m_Node?.behaviour?.OnBehaviourPause(c.playable, Frame(0, 1, PlayState.Paused));
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (state == PlayState.Playing || !m_Graph.IsValid()) { if (!m_Graph.IsValid()) Play(); return; }
            state = PlayState.Playing;
            foreach (var c in m_Clips) if (c.active) c.playable.m_Node?.behaviour?.OnBehaviourPlay(c.playable, Frame(0, 1, PlayState.Playing));
            played?.Invoke(this);
        }

        public void Stop()
        {
            bool wasValid = m_Graph.IsValid();
            state = PlayState.Paused;
            DestroyGraph();
            m_Time = initialTime;
            if (wasValid) stopped?.Invoke(this);
        }

        /// <summary>Brings the clips to the current time without advancing it.</summary>
        public void Evaluate()
        {
            if (m_PlayableAsset == null) return;
            if (!m_Graph.IsValid()) RebuildGraph();
            Process(m_Time, 0, state);
        }

        public void RebuildGraph()
        {
            DestroyGraph();
            m_Graph = PlayableGraph.Create(name, this);
            m_Graph.SetTimeUpdateMode(m_UpdateMode);
            // The clip playables created below stay standalone: no track mixer, no playable output
            // and no connection to m_Root, so the root has no inputs. In Unity, the timeline
            // playable wires each clip into its track's mixer and each track to an output.
            m_Root = m_PlayableAsset.CreatePlayable(m_Graph, gameObject);
            if (m_PlayableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.GetOutputTracks())
                {
                    if (track.muted) continue;
                    foreach (var clip in track.GetClips())
                    {
                        var p = track.CreateClipPlayable(m_Graph, gameObject, clip);
                        if (p.IsValid()) p.SetDuration(clip.duration);
                        m_Clips.Add(new ClipRun { clip = clip, track = track, playable = p });
                    }
                    foreach (var m in track.GetMarkers()) m_Markers.Add(new MarkerRun { marker = m, track = track });
                }
                foreach (var m in timeline.markerTrack?.GetMarkers() ?? Array.Empty<IMarker>()) m_Markers.Add(new MarkerRun { marker = m });
            }
            m_LastTime = m_Time;
        }

        private void DestroyGraph()
        {
            m_Gen++;
            if (!m_Graph.IsValid()) { m_Clips.Clear(); m_Markers.Clear(); return; }
            foreach (var c in m_Clips) if (c.active) Leave(c, PlayState.Paused);
            m_Graph.Destroy();
            m_Graph = default;
            m_Root = Playable.Null;
            m_Clips.Clear(); m_Markers.Clear();
        }

        /// <summary>
        /// Every frame built here has effectiveSpeed 1, and Process gives each clip inside its
        /// range weight 1. Unity takes a clip's weight from its track mixer, including blends and
        /// eases.
        /// </summary>
        private FrameData Frame(float dt, float weight, PlayState ps)
            => new FrameData { frameId = m_Frame, deltaTime = dt, weight = weight, effectiveSpeed = 1, effectivePlayState = ps, evaluationType = ps == PlayState.Playing ? FrameData.EvaluationType.Playback : FrameData.EvaluationType.Evaluate };

        private void Leave(ClipRun c, PlayState ps)
        {
            c.active = false;
            if (c.playable.IsValid()) c.playable.SetTime(Math.Min(Math.Max(m_Time - c.clip.start, 0), c.clip.duration) * c.clip.timeScale + c.clip.clipIn);
            c.playable.m_Node?.behaviour?.OnBehaviourPause(c.playable, Frame(0, 0, ps));
        }

        /// <summary>
        /// Brings every clip to time t. A callback that moves the time, evaluates again or stops the director ends
        /// this pass (the nested one has done the work).
        /// </summary>
        private void Process(double t, float dt, PlayState ps)
        {
            int gen = ++m_Gen;
            m_Frame++;
            if (t < m_LastTime) foreach (var m in m_Markers) if (m.marker.time > t) m.fired = false;
            if (m_Root.IsValid()) m_Root.SetTime(t);
            foreach (var c in m_Clips.ToArray())
            {
                // A clip counts as active only from its start up to its end, and at its end only
                // when that is also the timeline's end. Clip extrapolation is not applied, unlike
                // Unity, where extrapolation keeps a clip active before or after its range.
                bool inside = t >= c.clip.start && (t < c.clip.end || (t == c.clip.end && t >= duration));
                if (!inside)
                {
                    if (c.active) { Leave(c, PlayState.Paused); if (gen != m_Gen) return; }
                    continue;
                }
                var node = c.playable.m_Node;
                if (c.playable.IsValid()) c.playable.SetTime(c.clip.ToLocalTime(t));
                var info = Frame(dt, 1, ps);
                if (!c.active)
                {
                    c.active = true;
                    if (ps == PlayState.Playing) node?.behaviour?.OnBehaviourPlay(c.playable, info);
                    if (gen != m_Gen) return;
                }
                node?.behaviour?.PrepareFrame(c.playable, info);
                if (gen != m_Gen) return;
                node?.behaviour?.ProcessFrame(c.playable, info, c.track != null ? GetGenericBinding(c.track) : null);
                if (gen != m_Gen) return;
            }
            if (ps == PlayState.Playing)
            {
                foreach (var m in m_Markers.ToArray())
                {
                    if (m.fired || !(m.marker is INotification n)) continue;
                    var flags = m.marker is INotificationOptionProvider op ? op.flags : 0;
                    bool crossed = m.marker.time > m_LastTime && m.marker.time <= t || m.marker.time == t || (flags & NotificationFlags.Retroactive) != 0 && m.marker.time <= t;
                    if (!crossed) continue;
                    m.fired = true;
                    Notify(m.track, n);
                    if (gen != m_Gen) return;
                }
            }
            m_LastTime = t;
        }

        private void Notify(TrackAsset track, INotification n)
        {
            var target = track != null ? GetGenericBinding(track) : null;
            var go = target is GameObject g ? g : target is Component c ? c.gameObject : gameObject;
            if (go == null) return;
            foreach (var r in go.GetComponents<INotificationReceiver>()) r.OnNotify(m_Root, n, null);
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            m_Bindings[key] = value;
        }
        public Object GetGenericBinding(Object key) => key != null && m_Bindings.TryGetValue(key, out var v) ? v : null;
        public void ClearGenericBinding(Object key) { if (key != null) m_Bindings.Remove(key); }

        public void SetReferenceValue(PropertyName id, Object value) => m_References[id] = value;
        public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = m_References.TryGetValue(id, out var v); return v; }
        public void ClearReferenceValue(PropertyName id) => m_References.Remove(id);
    }
}
