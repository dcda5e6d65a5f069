using System;
using System.Collections.Generic;
using UnityEngine;


namespace ProjectSchoolNs
{
    public enum ValueCollectionType
    {
        /// <summary>
        /// 单个值
        /// </summary>
        Single,

        /// <summary>
        /// 数组
        /// </summary>
        Array,

        /// <summary>
        /// 列表
        /// </summary>
        List
    }
}
