/*
 * Abstract base for select-box panels, holding one static box dictionary that all subclasses
 * share.
 */
using System.Collections.Generic;
using ProjectSchoolNs.UINs;

public abstract class SelectBoxBase : UIPanelBase
{
    public static Dictionary<object, SelectBoxBase> boxDic = new Dictionary<object, SelectBoxBase>();

    public abstract void RefreshData();
    public abstract void Close();
}
