using System;
using UnityEngine;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 一个音符：Position.x 为开始的拍（十六分音符），Position.y 为音高序号，Length 为持续的拍数
    /// </summary>
    [Serializable]
    public class Note
    {
        public Vector2Int Position;
        public int Length = 1;
    }
}
