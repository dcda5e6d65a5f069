/*
 * Both constructors leave Score and TotalScore at zero; the guid constructor only sets Guid and
 * leaves UID at 0.
 */
using System;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 一位观众的积分：当前可用积分和累计积分（存档于 LiveUserScore.json）。
    /// UID 为旧版存档的数字键，读档时迁移到 Guid
    /// </summary>
    [Serializable]
    public class LiveUserScore
    {
        public long UID;
        public string Guid;
        public ulong Score;
        public ulong TotalScore;

        public LiveUserScore()
        {
        }

        public LiveUserScore(string guid)
        {
            Guid = guid;
        }
    }
}
