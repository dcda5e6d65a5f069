// Stand-in for the Unity engine: UnityEngine.ScriptableObject (CreateInstance sends Awake and OnEnable; assets come from Resources).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// CreateInstance and asset loads register instances in s_Live and send Awake then OnEnable;
    /// DestroyNow, once only, sends OnDisable then OnDestroy and unregisters.
    /// </summary>
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(string className)
        {
            var t = TypeFinder.Find(className);
            return t == null ? null : CreateInstance(t);
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Created(so);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        // Awake, then OnEnable, as the engine does when an instance is made or an asset is loaded
        internal static void Created(ScriptableObject so)
        {
            s_Live.Add(so);
            var aw = Messages.Find(so.GetType(), "Awake", false);
            if (aw != null) Messages.Call(so, aw);
            var en = Messages.Find(so.GetType(), "OnEnable", false);
            if (en != null) Messages.Call(so, en);
        }
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            var d = Messages.Find(GetType(), "OnDisable", false);
            if (d != null) Messages.Call(this, d);
            d = Messages.Find(GetType(), "OnDestroy", false);
            if (d != null) Messages.Call(this, d);
            s_Live.Remove(this);
            m_Destroyed = true;
        }
        public void SetDirty() { }
    }
}
