/*
 * A lazy per-type singleton. Instance returns null outside play mode or after quitting. Otherwise
 * it finds the scene object once, caches it, and warns in debug builds if there are duplicates.
 */
using UnityEngine;

// 标准单例模式
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static readonly object m_lock = new object();
    public static bool hasInitiate;
    private static T m_instance;
    protected static bool m_appIsQutting;

    protected virtual void Awake()
    {
        // Clears the quitting flag again, so Instance works once a new instance wakes up.
        m_appIsQutting = false;
    }

    public static T Instance
    {
        get
        {
            if (!Application.isPlaying)
            {
                return null;
            }

            if (m_appIsQutting)
            {
                return null;
            }

            lock (m_lock)
            {
                // Set on any access that gets past the play-mode and quitting checks, even when no
                // object is found.
                hasInitiate = true;

                if (m_instance != null)
                {
                    return m_instance;
                }

                m_instance = (T)FindObjectOfType(typeof(T));

                if (FindObjectsOfType(typeof(T)).Length > 1)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning("[Singleton] " + typeof(T).Name +
                                         " should never be more than 1 in scene!");
                    }

                    return m_instance;
                }

                return m_instance;
            }
        }
    }

    public virtual void OnApplicationQuit()
    {
        m_appIsQutting = true;
    }
}
