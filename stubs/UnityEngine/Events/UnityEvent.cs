// Stand-in for the Unity engine: UnityEngine.Events.UnityEvent/UnityAction (persistent listeners from the asset, then listeners added from code, called in order by Invoke).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener wired in the editor: a public method of the target (a component, or the first component of a
    /// GameObject that has it, else the GameObject's own, as SetActive), given the event's argument, or the static argument, or none.
    /// Asset form: {"calls": [{"target": {"ref": "Path"}, "method": "Name", "argument": "optional"}]}.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(object[] args)
        {
            var targets = target is GameObject go ? go.GetComponents<Component>().Cast<object>().Append(go) : new object[] { target };
            foreach (var t in targets)
            {
                var m = t.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method
                    && x.GetParameters().Length == (!string.IsNullOrEmpty(argument) ? 1 : args.Length));
                if (m == null) continue;
                m.Invoke(t, !string.IsNullOrEmpty(argument) ? new[] { Convert.ChangeType(argument, m.GetParameters()[0].ParameterType) } : args);
                return;
            }
            throw new MissingMethodException(target?.name, method);
        }
    }

    /// <summary>Holds the persistent listeners of the asset and the runtime listeners.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
        readonly List<Delegate> listeners = new List<Delegate>();

        protected void InvokePersistent(params object[] args) { foreach (var c in calls.ToArray()) c.Invoke(args); }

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
