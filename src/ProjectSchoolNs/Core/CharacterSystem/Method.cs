/*
 * Operation kinds Add, Mutiply, Set and Keep, numbered 0 to 3.
 */
namespace ProjectSchoolNs.Core.CharacterSystem
{
    public enum Method
    {
        Add,
        Mutiply,
        Set,
        Keep,
    }
}
