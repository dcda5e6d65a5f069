/*
 * Inspector test component that each frame converts its world position to a grid cell in
 * gridTransform. Its other fields are not touched here.
 */
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.MapNs;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// 用于测试更新<see cref="IMapStateDataV2"/>的可用性
/// </summary>
public class BlockStateTester : SerializedMonoBehaviour
{
    [SerializeReference]
    public IMapStateDataV2 Templete;
    public Vector3Int gridTransform;

    public bool isFind;
    public string[] data;

    private void Update()
    {
        this.gridTransform = TiledMapTransfrom.WorldPosToGridPosToVector3Int(this.transform.position);
    }
}
