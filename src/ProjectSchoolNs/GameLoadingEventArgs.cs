/*
 * Loading event payload with a loading flag and a progress value.
 */
using System;

namespace ProjectSchoolNs
{
    public struct GameLoadingEventArgs
    {
        public bool IsLoading;
        public float Progress;
    }
}
