/*
 * Holds a private method that calls Framework.I18nMgr.GetText with a fixed list of literal keys
 * and discards every result. Its only effect is whatever GetText does for each key.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
namespace ProjectSchoolNs
{
    internal class TEMP_TO_COLLECT
    {
        private void COLLECT()
        {
            
            
            
            Framework.I18nMgr.GetText("研究");

            Framework.I18nMgr.GetText("满意度");
            Framework.I18nMgr.GetText("影响力");
            Framework.I18nMgr.GetText("招募");
            Framework.I18nMgr.GetText("压力");
            Framework.I18nMgr.GetText("课程安排");
            Framework.I18nMgr.GetText("数据");
            Framework.I18nMgr.GetText("演说");
            Framework.I18nMgr.GetText("关系");
            Framework.I18nMgr.GetText("校长背包");
            
                Framework.I18nMgr.GetText("滚动");
            Framework.I18nMgr.GetText("自由滚动");
            Framework.I18nMgr.GetText("垂直滚动");
            Framework.I18nMgr.GetText("水平滚动");
            Framework.I18nMgr.GetText("自由移动");
            
        }
    }
}
