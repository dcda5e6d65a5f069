/*
 * Holds one instance's per-instance shader inputs as mutable fields. ToInstanceObject converts
 * them into the drawer's InstanceObject. The object also remembers which draw list holds it, so it
 * can remove itself. renderList is its only link to that list, and RemoveFromRenderer drops the
 * entry and clears the link.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 一个 GPU 实例化绘制的实例：几何范围、位置缩放、旋转、偏移矩阵和自定义数据。
/// 加入 GPUInstanceDrawerGroupV3 后每帧都会绘制，直到 RemoveFromRenderer
/// </summary>
[System.Serializable]
public class GPUInstancingObject
{
    public int ControlID;
    public int materialID;
    //xyz:顶点范围索引 w 时间偏移
    public Vector4 GeoCfg;
    //xyz:位置 w 缩放
    public Vector4 PosCfg;
    //xyz:旋转欧拉角
    public Vector4 rotCfg;
    //偏移矩阵
    public Matrix4x4 offsetTransform = Matrix4x4.identity;
    public Vector4 CustomData;
    public Vector4 CustomData2;
    public Vector4 CustomData3;
    public Vector4 CustomData4;

    /// <summary>
    /// 所在的绘制列表，未加入时为 null
    /// </summary>
    [System.NonSerialized]
    internal List<GPUInstancingObject> renderList;

    public GPUInstancingObject()
    {
    }

    /// <summary>
    /// Only the five given values are set: materialID and CustomData2 to CustomData4 stay zero, and
    /// offsetTransform stays identity.
    /// </summary>
    public GPUInstancingObject(int controlID, Vector4 geoCfg, Vector4 posCfg, Vector4 rotCfg, Vector4 customData)
    {
        ControlID = controlID;
        GeoCfg = geoCfg;
        PosCfg = posCfg;
        this.rotCfg = rotCfg;
        CustomData = customData;
    }

    /// <summary>
    /// All fields are value types copied here, so later edits to this object don't change an
    /// InstanceObject already returned.
    /// </summary>
    public GPUInstanceDrawer.InstanceObject ToInstanceObject()
    {
        return new GPUInstanceDrawer.InstanceObject
        {
            ControlID = ControlID,
            materialID = materialID,
            GeoCfg = GeoCfg,
            PosCfg = PosCfg,
            rotCfg = rotCfg,
            offsetTransform = offsetTransform,
            CustomData = CustomData,
            CustomData2 = CustomData2,
            CustomData3 = CustomData3,
            CustomData4 = CustomData4,
        };
    }

    public void RemoveFromRenderer()
    {
        // Calling this a second time, or on an object never added to a list, does nothing beyond
        // clearing the already-null link.
        renderList?.Remove(this);
        renderList = null;
    }
}
