/*
 * A singleton component that exposes one shared GameObjectPool to other code.
 */
using FrameworkNs;
using UnityEngine;

public class PoolManager : SingletonMonoBehaviour<PoolManager> {
    public UnityExtensions.GameObjectPool GameObjectPool;
}
