/*
 * Filter that checks an input path and writes its verdict into a Result.
 */
using FrameworkNs;

namespace ProjectSchoolNs.InputNs
{
    public interface IInputActionBindFilter
    {
        void CheckIsValid(string path, Result result);
    }
}
