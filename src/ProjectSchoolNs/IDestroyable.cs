/*
 * Exposes only a read-only flag that tells whether the object is destroyed.
 */
namespace ProjectSchoolNs
{
    //负责销毁GameObject的接口
    public interface IDestroyable
    {
        bool IsDestroy { get; }
    }
}
