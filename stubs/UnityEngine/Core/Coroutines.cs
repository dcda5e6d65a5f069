// Stand-in for the Unity engine: coroutines (Coroutine, YieldInstruction, WaitForSeconds..., CustomYieldInstruction, AsyncOperation) run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;            // what the coroutine waits for
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal Coroutines.Phase m_Phase;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>An operation that completes on a later frame (scene loads, Resources.LoadAsync...).</summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        internal Func<AsyncOperation, bool> m_Step;   // called once a frame; true when done
        internal int m_StartFrame;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        public AsyncOperation() { m_StartFrame = Time.frameCount; }
        internal AsyncOperation(Func<AsyncOperation, bool> step) : this() { m_Step = step; EngineLoop.AddOperation(this); }
        // true once finished
        internal bool Tick()
        {
            if (isDone) return true;
            if (Time.frameCount <= m_StartFrame) return false;
            if (m_Step != null && !m_Step(this)) return false;
            Complete();
            return true;
        }
        internal void Complete()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
            var c = m_Completed; m_Completed = null;
            try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static class Coroutines
    {
        internal enum Phase { Frame, Fixed, EndOfFrame }
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static bool s_InEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var co in s_All.ToArray())
                if (co.m_Owner == (object)owner && which(co)) co.m_Done = true;
            s_All.RemoveAll(c => c.m_Done);
        }

        internal static void Resume(Phase phase)
        {
            s_InEndOfFrame = phase == Phase.EndOfFrame;
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                if (co.m_Phase != phase || !Ready(co)) continue;
                Advance(co);
            }
            s_InEndOfFrame = false;
            s_All.RemoveAll(c => c.m_Done);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case WaitForSeconds _: return Time.frameCount >= co.m_ResumeFrame && Time.time >= co.m_ResumeTime;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount >= co.m_ResumeFrame;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_Phase = y is WaitForEndOfFrame ? Phase.EndOfFrame : y is WaitForFixedUpdate ? Phase.Fixed : Phase.Frame;
                co.m_ResumeFrame = y is WaitForEndOfFrame && !s_InEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (y is WaitForSeconds w) { co.m_ResumeTime = Time.time + w.m_Seconds; }
                if (y is Coroutine || y is AsyncOperation) co.m_ResumeFrame = Time.frameCount;
                if (Ready(co) && (y is Coroutine || y is AsyncOperation)) continue;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
        }
    }
}
