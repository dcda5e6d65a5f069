/*
 * Editor-created asset that holds a pool of RandomListItem entries of GameItem for dispatch.
 */
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

namespace ProjectSchoolNs.DispatchNs
{
    [CreateAssetMenu(fileName = "ItemPoolConfig", menuName = "DataTable/MiniGame/Dispatch/ItemPoolConfig")]
    public class ItemPoolConfig : ScriptableObject
    {
        public RandomListItem<GameItem>[] pool;
    }
}
