/*
 * A camera-specific BoundsBase with no members beyond an empty constructor.
 */
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.CameraNs
{
    public class CameraBounds : BoundsBase
    {
        public CameraBounds()
        {
        }
    }
}
