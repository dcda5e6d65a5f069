using System.Text;

namespace FrameworkNs
{
    /// <summary>
    /// The outcome of a check that several checkers may write into: whether it passed, and the
    /// text that tells why not.
    /// </summary>
    public class Result
    {
        public bool IsSucceed;
        public StringBuilder Message = new StringBuilder();

        public Result(bool isSucceed)
        {
            IsSucceed = isSucceed;
        }
    }
}
