/*
 * Tip entries hold a description, two key icons and a priority, and providers append their entries
 * to a list the caller passes in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public interface IFunctionTips
    {
        public string Desc { get; }
        public Sprite Key1Icon { get; }
        public Sprite Key2Icon { get; }
        public int Priority { get; }
    }
    
    public interface IFunctionTipsProvider
    {
        public void GetFunctions(List<IFunctionTips> functionTipsList);
    }
}
