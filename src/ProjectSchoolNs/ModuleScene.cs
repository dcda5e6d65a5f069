/*
 * Integer module scene ids. All is -1, so it never collides with the concrete ids 0 to 3.
 */
using ModFrameworkNs.Publish;
using JetBrains.Annotations;

namespace ProjectSchoolNs
{
    public struct ModuleScene
    {
        public const int All = -1;
        public const int Game = 0;
        public const int Main = 1;
        public const int Empty = 2;
        public const int Editor = 3;
    }
}
