using System;
using UnityEngine;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// 建筑风格枚举
    /// </summary>
    public enum BuildingStyleGroupEnum
    {
        CN , // 中国
        JP , // 日本
        EU , // 欧洲
    }

    /// <summary>
    /// 建造器类型
    /// </summary>
    public enum BuilderType
    {
        // 笔刷 / 矩阵铺设 
        Brush,
        Matrix,
    }
}
