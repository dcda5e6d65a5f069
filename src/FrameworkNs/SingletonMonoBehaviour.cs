using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// One behaviour of type T for the whole game: the first one awake is the instance, or, when
    /// none is, Instance puts one on a new object kept across scenes. OnCreateInstance runs once
    /// the instance is set.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        private static T instance;

        public static bool HasInstance => instance != null;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    go.AddComponent<T>().SetInstance();
                }
                return instance;
            }
        }

        private void SetInstance()
        {
            if (instance == this)
            {
                return;
            }
            instance = (T)this;
            OnCreateInstance();
        }

        protected virtual void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }
            SetInstance();
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        protected virtual void OnCreateInstance()
        {
        }
    }
}
