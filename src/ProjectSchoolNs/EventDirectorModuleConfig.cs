/*
 * Holds three reminder events as data; EventDirectorModule reads them after OnLoad fetches this
 * config through GetConfig.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 导演系统中由提醒触发的事件：学生没有班级、职位没有人、研究职位没有人
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/EventDirectorModuleConfig")]
    public class EventDirectorModuleConfig : ScriptableObject, IConfig
    {
        public DirectorEvent DE_NotClass;
        public DirectorEvent DE_JobSlotNoMember;
        public DirectorEvent DE_ResearchJobNoMember;
    }
}
