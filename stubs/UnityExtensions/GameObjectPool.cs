// Stand-in for the UnityExtensions add-on: UnityExtensions.GameObjectPool (named prefabs, or one prefab; Spawn/TakeOne reuses an inactive copy or makes a new one, Despawn/Recycle puts one back).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions
{
    [Serializable]
    public class GameObjectPool
    {
        [Serializable]
        public class Entry
        {
            public string name;
            public GameObject prefab;
        }

        public List<Entry> prefabs = new List<Entry>();
        public Transform root;

        [NonSerialized] Dictionary<string, List<GameObject>> spawned;

        public GameObjectPool()
        {
        }

        // A pool of one prefab under root, for TakeOne and Recycle.
        public GameObjectPool(GameObject prefab, Transform root)
        {
            prefabs.Add(new Entry { name = string.Empty, prefab = prefab });
            this.root = root;
        }

        public GameObject TakeOne() => Spawn(string.Empty);

        public void Recycle(GameObject go) => Despawn(go);

        // A spawned object goes back to the pool by being deactivated.
        public GameObject Spawn(string name)
        {
            spawned ??= new Dictionary<string, List<GameObject>>();
            if (!spawned.TryGetValue(name, out var list)) spawned[name] = list = new List<GameObject>();
            list.RemoveAll(g => !g);
            foreach (var g in list)
            {
                if (!g.activeSelf)
                {
                    g.SetActive(true);
                    return g;
                }
            }
            var entry = prefabs.Find(e => e.name == name);
            if (entry == null || !entry.prefab) throw new ArgumentException("GameObjectPool: no prefab named " + name);
            var go = UnityEngine.Object.Instantiate(entry.prefab, root);
            go.SetActive(true);
            list.Add(go);
            return go;
        }

        public void Despawn(GameObject go)
        {
            if (!go) return;
            go.SetActive(false);
            go.transform.SetParent(root, false);
        }
    }
}
