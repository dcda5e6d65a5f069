// Stand-in for the Unity engine: UnityEngine.Events.UnityEvent/UnityAction (the persistent listeners wired in the asset, then the
// listeners added from code, are called in order by Invoke).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener wired in the asset: a public method of the target, given in JSON as
    /// {"m_Target": {"ref": "Path"}, "m_MethodName": "Name"}; a GameObject target calls the first of its components that has it.</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] Object m_Target;
        [SerializeField] string m_MethodName;

        internal void Invoke(object[] args)
        {
            var targets = m_Target is GameObject go ? go.GetComponents<Component>().Cast<Object>().Append(go) : new[] { m_Target };
            foreach (var target in targets)
            {
                var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == m_MethodName && (m.GetParameters().Length == 0 || m.GetParameters().Length == args.Length))
                    .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
                if (method == null) continue;
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                return;
            }
        }
    }

    /// <summary>Holds the persistent listeners of the asset and the runtime listeners.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls) call.Invoke(args);
        }

        protected void AddDelegate(Delegate d) { if (d != null) listeners.Add(d); }

        protected void RemoveDelegate(Delegate d)
        {
            int i = listeners.FindIndex(l => l.Equals(d));
            if (i >= 0) listeners.RemoveAt(i);
        }

        // A copy, so listeners added or removed while invoking take effect on the next Invoke.
        protected Delegate[] Snapshot() => listeners.ToArray();

        public void RemoveAllListeners() => listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
