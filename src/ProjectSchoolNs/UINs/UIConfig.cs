/*
 * Config asset holding the two UI root references, one persistent and one per scene, created from
 * the DataTable menu.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 界面配置：启动时实例化的常驻界面根，和进入游戏场景时实例化的场景界面根
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/UI/UIConfig")]
    public class UIConfig : ScriptableObject, IConfig
    {
        public StaticUIRoot StaticUIRoot;
        public UIRoot DynamicUIRoot;
    }
}
