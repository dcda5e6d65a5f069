/*
 * Tile record holding its grid position, a signed byte state and an integer style.
 */
using JetBrains.Annotations;
using ProjectSchoolNs;
using UnityEngine;

#nullable enable

namespace Zennerix.Map
{
    public struct Tiled
    {

        /// <summary>
        /// 图块位置
        /// </summary>
        public Vector3Int pos;

        /// <summary>
        /// 图块状态
        /// </summary>
        public sbyte State;

        public int style;
    }
}
