/*
 * Data model for a segmented level bar in which each LevelSliderItemData covers one value range.
 * PrepareData gives every segment a share of the bar, either equal or in proportion to its range
 * length. It then turns Value into an overall fill fraction and, when a converter is set, builds
 * the boundary labels. PrepareData must run after ItemDatas and CurrentItemData are filled and
 * before Rate, ValueProgress or Counter are read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class LevelSliderData<T> : ILevelSliderData
    {
        public T CurrentUserData;

        public LevelSliderItemData<T> CurrentItemData;

        /// <summary>
        /// Fixed at construction, with no setter.
        /// </summary>
        private double value;

        public double Value => value;

        private Func<double, string> getCounterText;

        private double totalValue;

        private float valueProgress;

        private List<string> counter;

        IReadOnlyList<ILevelSliderItemData> ILevelSliderData.ItemDatas => ItemDatas;

        IReadOnlyList<string> ILevelSliderData.Counter => Counter;

        bool ILevelSliderData.ShowCounterTexts => getCounterText != null;

        bool ILevelSliderData.ShowItemContent => ShowItemContent;

        public List<string> Counter => counter;

        public List<LevelSliderItemData<T>> ItemDatas = new List<LevelSliderItemData<T>>();

        public double TotalValue => totalValue;

        public bool Even = true;

        public bool ShowItemContent = true;

        public float ValueProgress => valueProgress;

        public LevelSliderData(double value)
        {
            this.value = value;
        }

        public LevelSliderData(double value,Func<double, string> getCounterText)
        {
            this.value = value;
            this.getCounterText = getCounterText;
        }

        public void SetConvertCounterFunc(Func<double, string> getCounterText)
        {
            this.getCounterText = getCounterText;
        }

        public void PrepareData()
        {
            totalValue = 0;
            valueProgress = 0;

            for (int i = 0; i < ItemDatas.Count; i++)
            {
                var item = ItemDatas[i];
                // Ranges may be given in either order because the length is absolute, so (30,10)
                // counts as 20.
                totalValue += Mathf.Abs(item.Range.y - item.Range.x);
            }

            for (int i = 0; i < ItemDatas.Count; i++)
            {
                var item = ItemDatas[i];
                // With ranges (0,10), (10,30) and (30,60) the total is 60, so the shares are 1/6,
                // 2/6 and 3/6; with Even, each share is 1/3.
                double rate = Even ? 1f / ItemDatas.Count : Mathf.Abs(item.Range.y - item.Range.x) / totalValue;
                item.PrepareData((float)rate);
            }

            // Adds the shares of the segments before CurrentItemData plus the part of its own
            // share that Value covers. If CurrentItemData is not in the list, the result is the
            // sum of all shares.
            for (int i = 0; i < ItemDatas.Count; i++)
            {
                var item = ItemDatas[i];
                if (item == CurrentItemData)
                {
                    //进度 = 差值 * 阶数区间比率 + 已提供的区间比率
                    float min = Mathf.Min(item.Range.x, item.Range.y);
                    float max = Mathf.Max(item.Range.x, item.Range.y);

                    // Value 20 in segment (10,30) gives 0.5. Unequal shares then give 1/6 + 0.5 ×
                    // 2/6 = 1/3, and Even gives 1/3 + 0.5 × 1/3 = 0.5. Values outside the range
                    // clamp to 0 or 1.
                    float valuePercent = (float)Math.Clamp((Value - min)/(max - min),0,1);
                    float valueDiff = valuePercent * item.Rate;

                    valueProgress += valueDiff;

                    break;
                }

                valueProgress += item.Rate;
            }

            if (getCounterText == null)
            {
                return;
            }

            if (counter == null)
            {
                counter = new List<string>();
            }
            counter.Clear();

            // The first segment adds its start and every segment adds its end, so n segments give
            // n+1 labels; the ranges above give 0, 10, 30, 60.
            for (int i = 0; i < ItemDatas.Count; i++)
            {
                var item = ItemDatas[i];
                if (i == 0)
                {
                    counter.Add(getCounterText(item.Range.x));
                }
                counter.Add(getCounterText(item.Range.y));
            }
        }
    }

    public class LevelSliderItemData<T> : ILevelSliderItemData
    {
        public Color BgColor;

        public Color ContentColor;

        public Color BlockColor;

        public string Content;

        public Vector2 Range;

        public T UserData;

        Color ILevelSliderItemData.BgColor => BgColor;

        Color ILevelSliderItemData.ContentColor => ContentColor;

        Color ILevelSliderItemData.BlockColor => BlockColor;

        string ILevelSliderItemData.Content => Content;

        private float rate;

        public float Rate => rate;

        public void PrepareData(float rate)
        {
            this.rate = rate;
        }
    }
}
