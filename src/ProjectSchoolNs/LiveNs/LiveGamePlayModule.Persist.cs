/*
 * Root wrappers let JsonUtility save and load the user record array and the score array as two
 * objects.
 */
using System;

namespace ProjectSchoolNs.LiveNs
{
    public partial class LiveGamePlayModule
    {
        #region Persist Object
        [Serializable]
        private class LiveUser_PO
        {
            public LiveUserElement_PO[] LiveUserElements;
        }

        [Serializable]
        private class LiveScore_PO
        {
            public LiveUserScore[] LiveUserScores;
        }
        #endregion
    }
}
