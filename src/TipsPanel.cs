/*
 * Shows text for whatever the map selector is currently over, and clears it when the selector is
 * over nothing.
 */
using global::System.Collections;
using global::System.Collections.Generic;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using FrameworkNs;


public class TipsPanel : UIPanelBase
{
    public Text tipsText;

    protected override void Start()
    {
        base.Start();
        Module<MapModule>.Instance.MapSelecterSubModule.onOverTarget +=SyncTips;
        // Starts empty until the first hover event arrives.
        tipsText.text = "";
    }

    protected override void OnDestroy()
    {
        // Casting to object makes this a plain reference check that skips any overloaded ==
        // operator. The unsubscribe is skipped when no module instance exists at teardown.
        if ((object)Module<MapModule>.Instance!=null)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.onOverTarget -= SyncTips;
        }
        base.OnDestroy();
    }

    private void SyncTips(I_Selecteable over)
    {
        // A null target clears the text. Any other target shows its ToString result.
        if (over == null)
        {
            tipsText.text = "";
            return;
        }
        tipsText.text = over.ToString();
    }

}
