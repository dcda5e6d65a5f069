/*
 * Selectable, inspectable object that exposes its stacked student source instance.
 */
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    //单个对象拥有叠加的学生来源
    public interface I_StudentSourceOwner : I_FirstCustomInspectorObject, I_Selecteable
    {
        StudentSourceInstance studentSource { get; }
    }
}
