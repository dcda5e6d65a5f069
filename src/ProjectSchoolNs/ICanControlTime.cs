/*
 * Exposes a single flag that tells whether time control is allowed.
 */
namespace ProjectSchoolNs
{
    public interface ICanControlTime
    {
        bool CanControl { get; }
    }
}
