/*
 * Keeps a static registry from each non-empty Alias to the GameObjects carrying it: each instance
 * adds its object in Awake and removes it in OnDestroy, and an alias whose list empties is dropped
 * and its list returned to CollectionPool.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class FocusComponentAlias : MonoBehaviour
    {
        public string Alias;
        public static Dictionary<string, List<GameObject>> AliasDict = new();

        void Awake()
        {
            if (string.IsNullOrEmpty(Alias))
                return;

            if (!AliasDict.TryGetValue(Alias, out var gameObjectList)) AliasDict[Alias] = gameObjectList = CollectionPool.GetCollection<List<GameObject>>();
            gameObjectList.Add(gameObject);
        }

        private void OnDestroy()
        {
            if (string.IsNullOrEmpty(Alias))
                return;

            if (!AliasDict.TryGetValue(Alias, out var gameObjectList))
                return;

            if (!gameObjectList.Remove(gameObject))
                return;
            // The list is recycled only once no object under this alias remains.
            if (gameObjectList.Count > 0) 
                return;
            AliasDict.Remove(Alias);
            CollectionPool.Recycle(gameObjectList);
        }
    }
}
