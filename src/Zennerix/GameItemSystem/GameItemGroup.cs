/*
 * ScriptableObject asset, created from the DataTable/GameItem/GameItemGroup menu, that holds a
 * serialized list of GameItem templates.
 */
using System.Collections.Generic;
using ProjectSchoolNs.GameItemNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Zennerix.GameItemSystem
{
    [CreateAssetMenu(menuName = "DataTable/GameItem/GameItemGroup")]
    public class GameItemGroup :SerializedScriptableObject
    {
        public List<GameItem> itemGroup;
    }
}
