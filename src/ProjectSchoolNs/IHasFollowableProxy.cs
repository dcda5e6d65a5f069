using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Holds a settable followable proxy, which supplies position and visibility.
    /// </summary>
    public interface IHasFollowableProxy
    {
        IFollowableProxy Proxy { get; set; }
    }
}
