/*
 * Finds scene objects by name and keeps a static registry of objects grouped under alias strings.
 * Names resolve first from the serialized sceneObjects list, which every Awake copies into the
 * current instance's two dictionaries, and then from a scene search whose hit is cached. Alias
 * registration is static, so it works with no library present. Only an actual add or remove raises
 * OnAliasEntitiesChanged, and only on the current instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 场景物体目录：按名字找场景中的固定物体（如 "SceneRoot"、"DisasterWarningRoot"），
/// 以及按别名找界面和场景中登记过的物体（新手引导、高亮框用）。一个别名可以对应多个物体；
/// 别名登记有变化时发出 OnAliasEntitiesChanged
/// </summary>
public class SceneObjectLibrary : MonoBehaviour
{
    private static SceneObjectLibrary instance;
    /// <summary>
    /// Static, so alias registrations outlive any one library and are shared by all of them; the
    /// lists may hold destroyed objects until a read prunes them.
    /// </summary>
    private static readonly Dictionary<string, List<GameObject>> aliasEntities = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// 场景中有目录物体时用它，否则建一个空目录
    /// </summary>
    public static SceneObjectLibrary Instance
    {
        get
        {
            if (!instance)
            {
                // Lookup order is the cached instance, then any library in the loaded scenes, then
                // a new persistent one whose sceneObjects list is empty.
                instance = FindObjectOfType<SceneObjectLibrary>();
                if (!instance)
                {
                    var go = new GameObject(nameof(SceneObjectLibrary));
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<SceneObjectLibrary>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// 场景中预先放好的物体，按物体名登记
    /// </summary>
    [SerializeField]
    private List<GameObject> sceneObjects = new List<GameObject>();

    public readonly Dictionary<string, GameObject> NameObjectDict = new Dictionary<string, GameObject>();

    /// <summary>
    /// 登记物体到名字的反查
    /// </summary>
    public readonly Dictionary<GameObject, string> ObjectNameDict = new Dictionary<GameObject, string>();

    public event Action OnAliasEntitiesChanged;

    private void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
        // A library made on demand before the scene loaded stays the instance: the scene's objects are registered there.
        foreach (var go in sceneObjects)
        {
            if (go)
            {
                // Objects with the same name overwrite each other, so the last one in the list
                // wins.
                instance.NameObjectDict[go.name] = go;
                instance.ObjectNameDict[go] = go.name;
            }
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// 登记的物体，没有时按名字在场景中找
    /// </summary>
    public GameObject GetGameObject(string name)
    {
        // A cached entry whose object was destroyed fails the truth test and falls through to a
        // fresh search.
        if (NameObjectDict.TryGetValue(name, out var go) && go)
        {
            return go;
        }
        // GameObject.Find returns only active objects; a miss returns null and caches nothing.
        go = GameObject.Find(name);
        if (go)
        {
            NameObjectDict[name] = go;
            ObjectNameDict[go] = name;
        }
        return go;
    }

    public static void AddAliasEntities(string alias, GameObject go)
    {
        if (string.IsNullOrEmpty(alias) || !go)
        {
            return;
        }
        if (!aliasEntities.TryGetValue(alias, out var list))
        {
            aliasEntities[alias] = list = new List<GameObject>();
        }
        // Adding an object that is already listed changes nothing and raises no event.
        if (!list.Contains(go))
        {
            list.Add(go);
            NotifyChanged();
        }
    }

    public static void RemoveAliasEntities(string alias, GameObject go)
    {
        if (string.IsNullOrEmpty(alias) || !aliasEntities.TryGetValue(alias, out var list))
        {
            return;
        }
        // An alias loses its entry when its last object is removed, so ChackHaveAliasEntities then
        // returns false for it.
        if (list.Remove(go))
        {
            if (list.Count == 0)
            {
                aliasEntities.Remove(alias);
            }
            NotifyChanged();
        }
    }

    /// <summary>
    /// 该别名下仍存在的物体；没有时为空列表
    /// </summary>
    public static List<GameObject> GetAliasEntities(string alias)
    {
        var result = new List<GameObject>();
        if (!string.IsNullOrEmpty(alias) && aliasEntities.TryGetValue(alias, out var list))
        {
            // Destroyed objects are pruned from the stored list itself, without raising the change
            // event. The caller gets a copy, so editing the result leaves the registry unchanged.
            list.RemoveAll(go => !go);
            result.AddRange(list);
        }
        return result;
    }

    public static bool ChackHaveAliasEntities(string alias)
    {
        if (string.IsNullOrEmpty(alias) || !aliasEntities.TryGetValue(alias, out var list))
        {
            return false;
        }
        list.RemoveAll(go => !go);
        return list.Count > 0;
    }

    private static void NotifyChanged()
    {
        // Without a live library the change goes unannounced, and this path never creates one.
        if (instance)
        {
            instance.OnAliasEntitiesChanged?.Invoke();
        }
    }
}
