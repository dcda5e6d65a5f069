/*
 * Shows a reminder with the number of ongoing bully events and re-checks whenever the event module
 * reports that the bully list changed. The tooltip repeats that count, and each click moves the
 * map selection to the next bully event in turn, wrapping back to the first. Check, GetTipsData
 * and OnClick each read the live list from EventCircleModule, so they always see its current
 * contents.
 */
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.UINs.ReminderNs;
using FrameworkNs.UtilitiesNs;
using EventCircle;
using ProjectSchoolNs.EventCircleNs;
using CydaLin;
using ProjectSchoolNs.WorldNs;
using UnityEngine.UI;

public class BullyReminder : ReminderUIBase {

    public TextMeshProUGUI Counter;
    public UnityExtensions.Tween.TweenPlayer tween;
    /// <summary>
    /// Index of the event the next click will select; it persists between clicks while the list can
    /// grow or shrink.
    /// </summary>
    private int selectIndex;
    public void Start() {
        Module<EventCircleModule>.Instance.OnBullyListChanged += Check;

        ShowReminder = false;
        Check();
    }

    void OnDestroy() {
        Module<EventCircleModule>.Instance.OnBullyListChanged -= Check;
    }

    public override void Check() {
        if(Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(EventCircleType.bully, out var list) && list.Count > 0) {
            Counter.text = list.Count.ToString();
            // Setting normalizedTime back to 0 before playing forward restarts the tween, so the
            // animation replays on every recount.
            tween.normalizedTime = 0;
            tween.SetForwardDirectionAndEnabled();
            ShowReminder = true;
        } else {
            ShowReminder = false;
        }
    }

    public override void DestoryTipsData(GameObject destoryObject) {
        Helpers.DestroySelf(destoryObject);
    }

    public override GameObject GetTipsData() {
        if (Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(EventCircleType.bully, out var list) && list.Count > 0) {
            return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("X起事件正在发生", "{0}起事件正在发生", list.Count));
        }
        return null;
    }

    public override void OnClick() {
        if (!Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(EventCircleType.bully, out var list) || list.Count <= 0) {
            return;
        }

        try {
            // Clamped first because events may have ended since the last click. Example: the index
            // is 4 but only 3 events remain, so it clamps to 2, the third event is focused, and
            // the index then becomes 3 and wraps to 0.
            selectIndex = Mathf.Clamp(selectIndex, 0, list.Count - 1);
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(list[selectIndex]);
            Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus();
            selectIndex++;
            if (selectIndex >= list.Count) {
                selectIndex = 0;
            }
        }
        catch (System.Exception e) {       
            Debug.LogException(e);
        }
    }
}
