using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.CameraNs
{
    [Serializable]
    public struct CameraControlSimpleOptions
    {
        /// <summary>
        /// 摄影机位置
        /// </summary>
        public Optional<Vector3> Pos;

        /// <summary>
        /// 摄影机偏移值→[x:-360~360] , [y:-45~45]
        /// </summary>
        public Optional<Vector2Int> Rot;

        /// <summary>
        /// 相机缩放尺度
        /// </summary>
        public Optional<int> Zoom;
    }
}
