/*
 * Abstract base for item use effects. InvokeFunc does nothing here. Subclasses call it first and,
 * where they consume the item, read DestoryItemOnUse.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace Zennerix.GameItemSystem
{
    /// <summary>
    /// 物品功能基类。
    /// </summary>
    public abstract class GameItemFuncation : CommonButton.CommonButtonConfig
    {
        public bool DestoryItemOnUse;
        
        public virtual void InvokeFunc(GameItemInstance item) { }
    }
}
