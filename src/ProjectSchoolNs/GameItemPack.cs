/*
 * Holds its items in one list that callers fill directly; only the list reference is fixed.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 一次拾取的一组道具实例
    /// </summary>
    public class GameItemPack
    {
        public readonly List<GameItemInstance> items = new List<GameItemInstance>();
    }
}
