/*
 * Keeps a reminder about worried event circles in step with the event module. Start subscribes to
 * the worried-list change event and runs Check once, and OnDestroy removes the subscription. Check
 * shows the count and replays the tween when any circles exist, and hides the reminder otherwise.
 * Each click moves the map selection on to the next circle.
 */
using System;
using ProjectSchoolNs.UINs.ReminderNs;
using TMPro;
using UnityEngine;
using UnityExtensions.Tween;
using FrameworkNs;
using EventCircle;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.EventCircleNs;
using FMODUnity;
using System.Linq;
using ProjectSchoolNs.SchoolNs;
public class WorriedReminder : ReminderUIBase
{

    public TextMeshProUGUI Counter;
    public TweenPlayer tween;
    public void Start()
    {
        Module<EventCircleModule>.Instance.OnWorriedListChanged += Check;
        // Hidden first so the reminder stays off unless Check finds circles.
        ShowReminder = false;
        Check();

    }

    private void OnDestroy()
    {
        Module<EventCircleModule>.Instance.OnWorriedListChanged -= Check;

    }


    public override void Check()
    {
        if (Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(EventCircleType.worried, out var circleList) && circleList.Count > 0)
        {
            Counter.text = circleList.Count.ToString();
            // Rewinding to 0 before enabling replays the animation on every change that leaves
            // circles.
            tween.normalizedTime = 0;
            tween.SetForwardDirectionAndEnabled();
            ShowReminder = true;
            return;
        }
        ShowReminder = false;
    }

    public override void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public override GameObject GetTipsData()
    {
        if (Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(EventCircleType.worried, out var circleList) && circleList.Count > 0)
        {
            return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("X起事件正在发生", "{0}起事件正在发生", circleList.Count));
        }
        return null;
    }

    /// <summary>
    /// Index of the next circle to select; it is clamped on each click because the list may have
    /// changed size.
    /// </summary>
    int selectIndex = 0;
    public override void OnClick()
    {
        if (!Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(EventCircleType.worried, out var circleList) || circleList.Count <= 0)
        {
            return;
        }
        {
            try
            {
                selectIndex = Mathf.Clamp(selectIndex, 0, circleList.Count - 1);
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(circleList[selectIndex]);
                Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus(0.1f);
                // With four circles, clicks select 0, 1, 2 and 3, then wrap back to 0.
                selectIndex++;
                if (selectIndex >= circleList.Count)
                {
                    selectIndex = 0;
                }
            }
            catch (Exception e)
            {
                // Any exception from selecting or focusing is logged here rather than passed to
                // the caller.
                Debug.LogException(e);
            }
        }
    }
}
