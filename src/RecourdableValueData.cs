/*
 * Records a time series of (time, value) pairs. SetData appends samples, merging any that arrive
 * within interval of the last appended one into the tail entry. It trims the oldest entry once the
 * list exceeds maxRecordCount, and widens min, max and maxTime. Evaluate reads the series back at
 * any time by linear interpolation between the nearest samples around it.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;


public class RecourdableValueData : Recourdable
{
    /// <summary>
    /// 上次记录的数据
    /// </summary>
    [HideInInspector]
    public (float, float) lastData => dataList.Count <= 0 ? default : dataList.Last.Value;

    /// <summary>
    /// 记录上次数据的时间
    /// </summary>
    public float lastTime = 0;

    /// <summary>
    /// 数据列表
    /// </summary>
    public LinkedList<(float, float)> dataList = new LinkedList<(float, float)>();

    /// <summary>
    /// 记录间隔，如果这次记录距离上次时间还小于这个间隔时间,就用这次记录的数据替换掉上一次的数据
    /// </summary>
    public float interval = 1;

    /// <summary>
    /// min starts at 0 and max at 1, and both only widen in SetData, so the tracked range always
    /// covers 0 to 1.
    /// </summary>
    public float min;


    public float max = 1;
    public int maxRecordCount;

    /// <summary>
    /// 数值数据
    /// </summary>
    /// <param name="interval">记录间隔，如果这次记录距离上次时间还小于这个间隔时间,就用这次记录的数据替换掉上一次的数据</param>
    /// <param name="maxRecordCount">最大记录数量</param>
    public RecourdableValueData(float interval = 1, int maxRecordCount = 10000)
    {
        this.maxRecordCount = maxRecordCount;
        this.interval = interval;
        dataList = new LinkedList<(float, float)>();
    }

    /// <summary>
    /// 数值数据
    /// </summary>
    public RecourdableValueData()
    {
        this.interval = 1;
        this.maxRecordCount = 10000;
        dataList = new LinkedList<(float, float)>();
    }

    /// <summary>
    /// 每次设置数据都会把时间和数据作为键值对记录，下一次设置数据时会判断和上一次的时间间隔是否归入间隔计时，如果是就用现在的替换上一个 数据
    /// </summary>
    public void SetData(float time, float data)
    {
        // lastTime moves only on append, so merging measures from the last appended sample: with
        // interval 1 after an append at 0, data at 0.4 and 0.9 overwrite the tail and data at 1.2
        // appends. While the list is empty, such a sample is not stored but still updates min and
        // max.
        if (time - lastTime < interval)
        {
            if (dataList.Count > 0)
            {
                dataList.Last.Value = (time, data);
            }
        }
        else
        {
            // The check runs before adding, so the list can settle at maxRecordCount + 1 entries.
            if (dataList.Count > maxRecordCount)
            {
                dataList.RemoveFirst();
            }

            dataList.AddLast((time, data));
            lastTime = time;
        }

        min = Mathf.Min(min, data);
        max = Mathf.Max(max, data);
        maxTime = Mathf.Max(maxTime, time);
    }

    /// <summary>
    /// 通过时间读取数据
    /// </summary>
    /// <returns>传入时间的数值</returns>
    public float Evaluate(float Time)
    {
        // 默认返回数值
        float result = float.NaN;

        // 2个值
        (float, float) head = (float.NegativeInfinity, float.NaN);
        (float, float) foot = (float.PositiveInfinity, float.NaN);

        // 遍历计算
        foreach ((float, float) data in dataList)
        {
            // A full scan that does not depend on order: head is the latest sample at or before
            // Time, and foot is the earliest at or after it; an empty list returns NaN.
            if (data.Item1 > head.Item1 && data.Item1 <= Time)
            {
                head = data;
            }

            if (data.Item1 < foot.Item1 && data.Item1 >= Time)
            {
                foot = data;
            }
        }

        if (!float.IsNaN(head.Item2))
        {
            result = head.Item2;
        }

        if (!float.IsNaN(foot.Item2))
        {
            result = foot.Item2;
        }

        // If both sides land on the same sample because Time matches it exactly, that sample's
        // value is kept and no interpolation is done.
        if (!float.IsNaN(head.Item2) && !float.IsNaN(foot.Item2) && foot.Item1 > head.Item1)
        {
            float Range = foot.Item1 - head.Item1;
            Range = (Time - head.Item1) / Range;
            // Example: samples (0, 10) and (2, 20) at Time 1.5 give (1.5 - 0) / 2 = 0.75 and a
            // result of 17.5; past the last sample only head is found, and its value is held.
            result = Mathf.Lerp(head.Item2, foot.Item2, Range);
        }

        return result;
    }
}
