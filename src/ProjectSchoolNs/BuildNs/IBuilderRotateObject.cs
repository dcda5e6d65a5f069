/*
 * Builder object that can be rotated, with the direction given by isRight.
 */
namespace ProjectSchoolNs.BuildNs
{
    /// <summary>
    /// 支持旋转操作
    /// </summary>
    public interface IBuilderRotateObject
    {
        void RotateObject(bool isRight);
    }
}
