using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Null checks that also see a destroyed engine object as null, whatever the static type.
    /// </summary>
    public static class ObjectUtility
    {
        public static bool IsNull(this object obj)
        {
            return obj == null || (obj is Object unityObject && unityObject == null);
        }

        public static bool IsNotNull(this object obj)
        {
            return !IsNull(obj);
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            return gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return GetOrAddComponent<T>(component.gameObject);
        }

        /// <summary>
        /// Adds a component to the object that holds this one.
        /// </summary>
        public static T AddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.AddComponent<T>();
        }
    }
}
