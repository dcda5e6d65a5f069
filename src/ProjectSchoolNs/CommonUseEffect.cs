
/*
 * Plain use effect: it runs the base behaviour, then destroys the used item only when
 * DestoryItemOnUse is set.
 */
using Zennerix.GameItemSystem;

using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;

using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// COMMON功能
    /// </summary>
    public class CommonUseEffect : GameItemFuncation
    {
        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            
            if(DestoryItemOnUse) item.DestroySelf();
        }
    }
}
