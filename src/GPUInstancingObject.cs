using UnityEngine;

/// <summary>
/// 一个 GPU 实例化绘制的实例：几何范围、位置缩放、旋转、偏移矩阵和自定义数据
/// </summary>
[System.Serializable]
public struct GPUInstancingObject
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
    public Matrix4x4 offsetTransform;
    public Vector4 CustomData;
    public Vector4 CustomData2;
    public Vector4 CustomData3;
    public Vector4 CustomData4;

    public GPUInstancingObject(int controlID, Vector4 geoCfg, Vector4 posCfg, Vector4 rotCfg, Vector4 customData)
    {
        ControlID = controlID;
        materialID = 0;
        GeoCfg = geoCfg;
        PosCfg = posCfg;
        this.rotCfg = rotCfg;
        offsetTransform = Matrix4x4.identity;
        CustomData = customData;
        CustomData2 = Vector4.zero;
        CustomData3 = Vector4.zero;
        CustomData4 = Vector4.zero;
    }
}
