/*
 * Draws a segmented horizontal bar: colored blocks whose widths are shares of the bar's rect
 * width, counter labels placed at block edges, and a pointer for a current value. Blocks and
 * labels come from two containers that are created lazily and instantiate prefabs on demand. Each
 * drawing method opens a visibility scope on a container and takes one item per drawn entry. Label
 * x positions are running sums of block widths from the left edge. SetCounterText reuses the
 * widths of blocks drawn earlier, so it must run after one of the block-drawing methods.
 */
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class LevelSlider : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField]
        private RectTransform pointer;

        [SerializeField]
        private LevelSliderElement elementPrefab;

        [SerializeField]
        private Transform elementRoot;

        [SerializeField]
        private TMP_Text counterTextPrefab;

        /// <summary>
        /// Whichever method first needs a container creates it. SetCounterText reads elements
        /// without creating it, so calling it first would fail.
        /// </summary>
        private SimpleElementContainer<LevelSliderElement> elements;
        private SimpleElementContainer<TMP_Text> counterTexts;

        /// <summary>
        /// Element values are treated as ascending cumulative thresholds. colors is indexed in
        /// parallel and needs at least as many entries as there are elements.
        /// </summary>
        public void SetEnvironmentModuleElements(IList<CommonMiscTable.EnvironmentModuleElement> environmentModuleElements, float curValue, bool startByMinCount, IList<Color> colors, Func<float, string> getValueText = null)
        {
            if (elements == null)
            {
                elements = new SimpleElementContainer<LevelSliderElement>(CreateLevelSliderElement);
            }

            if (counterTexts == null)
            {
                counterTexts = new SimpleElementContainer<TMP_Text>(OnCreateCounterText);
            }

            using (var textScope = counterTexts.InitVisibleElementByScope())
            {
                using (var elementScope = elements.InitVisibleElementByScope())
                {
                    // The largest threshold is the denominator for every width and for the
                    // pointer. Max throws on an empty list.
                    var maxValue = environmentModuleElements.Max(tmp => tmp.value);
                    // Example: max 60, curValue 45 and a 300-wide bar give 0.75 × 300 = 225.
                    // Values outside 0..max clamp to either end.
                    var pointerAnchoredX = Mathf.Clamp01(curValue / maxValue) * rectTransform.rect.width;
                    float textAnchorX = 0;
                    for (int i = 0; i < environmentModuleElements.Count; i++)
                    {
                        var text = environmentModuleElements[i].GetText();
                        var color = colors[i];
                        var element = elementScope.TakeOne();
                        element.SetData(color, text, false);

                        float lastValue = 0;
                        if (i > 0)
                        {
                            lastValue = environmentModuleElements[i - 1].value;
                        }

                        // Each block spans from the previous threshold to its own. Thresholds 10,
                        // 30 and 60 on a 300-wide bar give widths 50, 100 and 150.
                        var rate = (environmentModuleElements[i].value - lastValue) / maxValue;
                        var width = rectTransform.rect.width * rate;
                        RectTransform image = element.transform as RectTransform;
                        image.sizeDelta = new Vector2(width, image.sizeDelta.y);

                        //设置计数器文本
                        var counterText = textScope.TakeOne();

                        float textX;
                        // textAnchorX is the running left edge of the current block. With
                        // startByMinCount the label sits at that left edge, otherwise at the right
                        // edge. In the example above the labels land at 0, 50, 150 or at 50, 150,
                        // 300.
                        textX = startByMinCount ? textAnchorX : textAnchorX + width;
                        textAnchorX += width;

                        // Without a formatter the raw value's ToString is shown.
                        if (getValueText == null)
                        {
                            counterText.text = environmentModuleElements[i].value.ToString();
                        }
                        else
                        {
                            counterText.text = getValueText(environmentModuleElements[i].value);
                        }

                        counterText.rectTransform.anchoredPosition =
                            new Vector2(textX, counterText.rectTransform.anchoredPosition.y);
                    }

                    pointer.anchoredPosition = new Vector2(pointerAnchoredX, 0);

                }
            }


        }

        /// <summary>
        /// Draws from a data object that supplies its own per-block rates, colors, contents and
        /// counter strings.
        /// </summary>
        public void RefreshByData(ILevelSliderData levelSliderData)
        {
            if (elements == null)
            {
                elements = new SimpleElementContainer<LevelSliderElement>(CreateLevelSliderElement);
            }

            if (counterTexts == null)
            {
                counterTexts = new SimpleElementContainer<TMP_Text>(OnCreateCounterText);
            }

            using (var textScope = counterTexts.InitVisibleElementByScope())
            {
                using (var elementScope = elements.InitVisibleElementByScope())
                {
                    //准备数据
                    levelSliderData.PrepareData();

                    // PrepareData has run above, so ValueProgress, ItemDatas and Counter read
                    // below reflect it.
                    var rect = rectTransform.rect;
                    float textAnchorX;
                    //先画指针
                    if (pointer)
                    {
                        // Unlike SetProgress and SetEnvironmentModuleElements, this method treats
                        // the pointer as optional. ValueProgress is a fraction of the width and is
                        // not clamped here.
                        var pointerAnchoredX = rect.width * levelSliderData.ValueProgress;
                        pointer.anchoredPosition = new Vector2(pointerAnchoredX, 0);
                    }

                    textAnchorX = 0;
                    for (int i = 0; i < levelSliderData.ItemDatas.Count; i++)
                    {

                        var data = levelSliderData.ItemDatas[i];
                        // When ShowItemContent is off, the block gets null text.
                        var text = levelSliderData.ShowItemContent ? data.Content : null;
                        var color = data.BlockColor;
                        var element = elementScope.TakeOne();
                        element.SetData(color, text, false);

                        
                        // Rate is each block's own share of the full width, not a cumulative
                        // threshold.
                        var width = rect.width * data.Rate;
                        RectTransform image = element.transform as RectTransform;
                        image.sizeDelta = new Vector2(width, image.sizeDelta.y);

                        if (levelSliderData.ShowCounterTexts)
                        {
                            //设置计数器文本
                            var counterText = textScope.TakeOne();
                            // The anchor advances before the label is placed, so Counter[i + 1]
                            // marks the right edge of block i.
                            textAnchorX += width;

                            
                            counterText.text = levelSliderData.Counter[i + 1];
                            counterText.rectTransform.anchoredPosition =
                                new Vector2(textAnchorX, counterText.rectTransform.anchoredPosition.y);

                            // The leftmost label, Counter[0], is taken once alongside the first
                            // block and pinned at x = 0, so Counter needs ItemDatas.Count + 1
                            // entries. Rates 0.25 and 0.75 on a 400-wide bar put Counter[1] at
                            // 100, Counter[2] at 400 and Counter[0] at 0.
                            if (i == 0)
                            {
                                counterText = textScope.TakeOne();
                                
                                counterText.text = levelSliderData.Counter[0];
                                counterText.rectTransform.anchoredPosition =
                                    new Vector2(0, counterText.rectTransform.anchoredPosition.y);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks are sized by weight relative to the total weight. colors and weight are indexed
        /// in parallel with titles.
        /// </summary>
        public void SetTitleByWeight(IList<Color> colors, IList<float> weight, IList<string> titles)
        {
            if (elements == null)
            {
                elements = new SimpleElementContainer<LevelSliderElement>(CreateLevelSliderElement);
            }

            using (var elementScope = elements.InitVisibleElementByScope())
            {
                // Weights are relative: 1 and 3 on a 200-wide bar give 50 and 150.
                var maxWeight = weight.Sum();
                for (int i = 0; i < titles.Count; i++)
                {
                    var title = titles[i];
                    var color = colors[i];
                    var rate = weight[i] / maxWeight;
                    var width = rectTransform.rect.width * rate;
                    
                    // A zero or negative share takes no block, so later block indices shift
                    // against title indices, which SetCounterText relies on. If every weight is
                    // zero, 0/0 gives NaN and nothing is drawn.
                    if (width > 0)
                    {
                        var element = elementScope.TakeOne();
                        element.SetData(color, title, false);

                        RectTransform image = element.transform as RectTransform;
                        image.sizeDelta = new Vector2(width, image.sizeDelta.y);

                    }
                }
            }

        }

        /// <summary>
        /// Same proportional layout as the list overload, but each item also carries whether its
        /// title shows, an icon and an optional subtitle.
        /// </summary>
        public void SetTitleByWeight(IList<LevelSliderWeightItem> levelSliderWeightItems)
        {
            if (elements == null)
            {
                elements = new SimpleElementContainer<LevelSliderElement>(CreateLevelSliderElement);
            }

            using (var elementScope = elements.InitVisibleElementByScope())
            {
                var maxWeight = levelSliderWeightItems.Sum(t => t.Weight);
                for (int i = 0; i < levelSliderWeightItems.Count; i++)
                {
                    var data = levelSliderWeightItems[i];
                    var title = data.Title;
                    var color = data.Color;
                    var icon = data.Icon;
                    var rate = data.Weight / maxWeight;
                    var showSubTitle = data.ShowSubTitle;
                    var subTitle = data.SubTitle;
                    var width = rectTransform.rect.width * rate;

                    // Skipped items take no block here either, so block indices can differ from
                    // item indices.
                    if (width > 0)
                    {
                        var element = elementScope.TakeOne();
                        element.SetData(color, title, data.ShowTitle);
                        element.SetIcon(icon);
                        element.SetSubTitle(showSubTitle,subTitle);

                        RectTransform image = element.transform as RectTransform;
                        image.sizeDelta = new Vector2(width, image.sizeDelta.y);

                    }
                }
            }

        }

        /// <summary>
        /// Rates are used directly as fractions of the bar width, with no normalization against the
        /// other items.
        /// </summary>
        public void SetTitle(IList<LevelSliderRateItem> levelSliderRateItems)
        {
            if (elements == null)
            {
                elements = new SimpleElementContainer<LevelSliderElement>(CreateLevelSliderElement);
            }

            using (var elementScope = elements.InitVisibleElementByScope())
            {
                for (int i = 0; i < levelSliderRateItems.Count; i++)
                {
                    var data = levelSliderRateItems[i];
                    var title = data.Title;
                    var color = data.Color;
                    // A rate of 0.5 on a 300-wide bar is 150 wide whatever the other rates are.
                    var rate = data.Rate;
                    var width = rectTransform.rect.width * rate;

                    if (width > 0)
                    {
                        var element = elementScope.TakeOne();
                        element.SetData(color, title, data.ShowTitle);

                        RectTransform image = element.transform as RectTransform;
                        image.sizeDelta = new Vector2(width, image.sizeDelta.y);

                    }
                }
            }

        }

        /// <summary>
        /// Places one label per text, using the widths of blocks already drawn. elements must exist
        /// and hold at least texts.Count blocks.
        /// </summary>
        public void SetCounterText(IList<string> texts, bool jumpFirstElement = false)
        {
            if (counterTexts == null)
            {
                counterTexts = new SimpleElementContainer<TMP_Text>(OnCreateCounterText);
            }

            using (var scope = counterTexts.InitVisibleElementByScope())
            {
                float lastRightEdge = 0;
                for (int i = 0; i < texts.Count; i++)
                {
                    var counterText = scope.TakeOne();
                    RectTransform image = elements.Elements[i].transform as RectTransform;
                    // Without jumpFirstElement, label i sits at the left edge of block i; with it,
                    // at the right edge. Widths 50 and 150 give 0 and 50, or 50 and 200.
                    var x = jumpFirstElement ? lastRightEdge + image.rect.width : lastRightEdge;
                    lastRightEdge += image.rect.width;
                    counterText.text = texts[i];
                    counterText.rectTransform.anchoredPosition = new Vector2(x, counterText.rectTransform.anchoredPosition.y);
                }
            }
        }

        /// <summary>
        /// Labels are cloned under the prefab's own parent, so their anchoredPosition is in the
        /// same space as the prefab's.
        /// </summary>
        TMP_Text OnCreateCounterText()
        {
            return Instantiate(counterTextPrefab, counterTextPrefab.transform.parent);
        }

        LevelSliderElement CreateLevelSliderElement()
        {
            // Blocks go under elementRoot when one is set, otherwise beside the prefab.
            return Instantiate(elementPrefab, elementRoot ?? elementPrefab.transform.parent);
        }

        /// <summary>
        /// progress is a 0–1 fraction of the width and is not clamped. 0.5 on a 300-wide bar puts
        /// the pointer at 150.
        /// </summary>
        public void SetProgress(float progress)
        {
            pointer.anchoredPosition = new Vector2(progress * rectTransform.rect.width, 0);
        }
    }
}
