/*
 * Highlight frame view with a clean event and a Release that takes a user-release flag.
 */
using System;

namespace ProjectSchoolNs.HighlightFrameNs
{
    public interface IHighlightFrameView
    {
        event Action OnClean;
        void Release(bool isUserRelease);
    }
}
