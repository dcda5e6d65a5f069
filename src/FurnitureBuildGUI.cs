/*
 * Keeps a two-way lookup between grid cells and blueprint GameObjects and parents each added
 * object under this component's transform.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

/// <summary>
///     显示蓝图
/// </summary>
public class FurnitureBuildGUI : MonoBehaviour
{
    public readonly Dictionary<Vector3Int, GameObject> posToGo = new();
    public readonly Dictionary<GameObject, Vector3Int> goToPos = new();

    public void Add(GameObject go, Vector3Int pos)
    {
        posToGo[pos] = go;
        // The indexer above replaces an existing entry for a repeated cell, while Add throws if
        // the same object is added twice.
        goToPos.Add(go, pos);

        //把建造蓝图挂到自己的节点上
        go.transform.parent = transform;
    }
}
