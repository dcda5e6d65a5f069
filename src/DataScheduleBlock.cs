/*
 * Draws a single track of the current day's schedule as coloured blocks laid along RootRect.
 * ShowSchedule returns all pooled blocks, then picks a track active today, preferring one named
 * Display. Evaluate scales each clip's start and end by 60, and DrawClip maps them from ViewRange
 * onto the rect's width. Blocks come from a lazily created pool whose callbacks keep spare blocks
 * hidden under this object.
 */
using System.Linq;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.UI;
using ProjectSchoolNs;
using FrameworkNs.PoolNs;

public class DataScheduleBlock : MonoBehaviour
{
    public TMP_Text NameText;

    public TipsBlock NameTips;

    public Image IconImg;

    /// <summary>
    /// Window of the timeline shown, in the units the clip times have after Evaluate multiplies
    /// them by 60; DrawClip maps ViewRange.x to the rect's left edge and ViewRange.y to its right
    /// edge.
    /// </summary>
    public Vector2 ViewRange = new Vector2(360, 1500);

    public RectTransform RootRect;

    public ObjectPool<ScheduleEventBlock>  pool;

    ScheduleEventBlock OnCreateElement()
    {
        var element = ObjectTable.GetUIDataInstanceComponment<ScheduleEventBlock>("ScheduleEventBlock",UILayer.MiddleUI, null);
        element.gameObject.SetActive(false);
        element.transform.SetParent(this.transform);
        element.transform.localScale = Vector3.one;
        return element;
    }

    void OnRecycleElement(ScheduleEventBlock obj)
    {
        obj.transform.SetParent(this.transform);
        obj.gameObject.SetActive(false);
    }

    public void SetData(string name, Sprite icon)
    {
        NameText.text = name;
        IconImg.sprite = icon;
        NameTips.OverrideTipsData = name;
    }

    public void ShowSchedule(ScheduleInstance scheduleInstance)
    {
        //Clear up
        if (pool == null)pool = new ObjectPool<ScheduleEventBlock>(10, OnCreateElement, OnRecycleElement);
        
        // Returns the blocks drawn by the previous call before drawing, so repeated calls do not
        // stack blocks.
        pool.RecycleAll();

        // DayActive is indexed from zero, so day 1 reads index 0.
        var currentDay = Module<TimeModule>.Instance.TimePoint.Day - 1;
        var targetTrack = scheduleInstance.TrackInstances.Where(t => t.TrackAsset is IDayActive activeTrack && activeTrack.DayActive[currentDay]);
        var currentTrack = targetTrack.FirstOrDefault((t) => t.TrackAsset.name == "Display");// 寻找名字为Display的Track作为摘要显示
        if (currentTrack == null) currentTrack = targetTrack.FirstOrDefault(); // 否则直接使用第一个
        if (currentTrack != null) Evaluate(currentTrack);
    }



    void Evaluate(ScheduleTrackInstance currentTrack)
    {
        foreach (var item in currentTrack.TimelineClips)
        {
            Vector2 SE;
            SE.x = (float)item.start * 60;
            SE.y = (float)item.end * 60;
            DrawClip(RootRect.rect, item, ViewRange, SE);
        }
    }


    void DrawClip(Rect rect, TimelineClip item, Vector2 ViewRange, Vector2 SE)
    {
        var asset = (IScheduleBlockAsset)item.asset;
        var block = pool.TakeOne();
        block.transform.SetParent(RootRect);
        block.gameObject.SetActive(true);
        block.Text.text = asset.BlockName;
        block.tips.OverrideTipsData = asset.BlockName;
        block.BG.color = ColorPlatteUtil.GetScheduleBlockColor(asset.ScheduleType);
        var fullLength = rect.width;
        var start = SE.x;
        var end = SE.y;
        start -= ViewRange.x;
        end -= ViewRange.x;
        var viewLength = (ViewRange.y - ViewRange.x);
        start = start / viewLength;
        end = end / viewLength;
        // Example with ViewRange (360, 1500) and a width of 1140: a clip from 8 to 10 gives SE
        // (480, 600) and fractions 120/1140 and 240/1140, so the left edge moves in by 120 and the
        // right edge by 900.
        rect = rect.AddXMin(fullLength * start);
        rect = rect.SubXMax(fullLength - fullLength * end);

        block.transform.localPosition = rect.position;
        block.GetComponent<RectTransform>().sizeDelta = rect.size;
    }
}
