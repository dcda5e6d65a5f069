/*
 * Fills one row of an environment level display from a Data value. SetData copies the icon,
 * colours, name and signed score into the serialized UI parts and picks the score background
 * colour by the score's sign. It also stores the tips factory and shows or hides the level slider.
 * The stored factory is what makes the element tipsable and is what GetTipsData calls.
 */
using System;
using ProjectSchoolNs.RedPointNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class EnvironmentLevelPointUIElement : MonoBehaviour, I_Tipsable
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image bg;
        [SerializeField] private TMP_Text nameTxt;
        [SerializeField] private TMP_Text scoreTxt;
        [SerializeField] private Image scoreBg;
        [SerializeField] private LevelSlider slider;
        [SerializeField] private GameObject sliderGo;
        [SerializeField] private RedPointDisplay redPointDisplay;

        public struct Data
        {
            //基础信息
            public string Name;
            public Color NameColor;
            public Sprite Icon;
            public int Score;
            public Color BgColor;
            public Func<GameObject> GetTips;

            public LevelSliderData<int> SliderData;
        }

        private Func<GameObject> callback;

        /// <summary>
        /// True exactly when the last SetData supplied a GetTips factory; GetTipsData just invokes
        /// that factory and returns its object.
        /// </summary>
        public bool Tipsable => callback != null;

        public void SetData(Data data)
        {
            // Unity's bool operator is false for a destroyed component, so calls arriving after
            // destruction return before any serialized field is touched.
            if (!this) //本身不存在
                return;


            icon.sprite = data.Icon;
            bg.color = data.BgColor;
            nameTxt.text = data.Name;
            nameTxt.color = data.NameColor;
            // Only positive scores get an explicit plus sign: 5 shows "+5", -3 shows "-3" and 0
            // shows "0".
            scoreTxt.text = data.Score > 0 ? $"+{data.Score}" : data.Score.ToString();
            if (data.Score > 0)
            {
                scoreBg.color = ColorPlatteUtil.GlobalTable.ConstructionPoint; //获得构造点颜色
            }
            else if (data.Score < 0)
            {
                scoreBg.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad; //恶意扣分颜色
            }
            else
            {
                scoreBg.color =
                    ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.ModuleBG, 0.4f); //0分模块背景颜色有些透明，跟着模块重设颜色
            }

            callback = data.GetTips;
            // A null SliderData hides the whole slider object rather than refreshing it with empty
            // data.
            if (data.SliderData != null)
            {
                sliderGo.SetActive(true);
                slider.RefreshByData(data.SliderData);
            }
            else
            {
                sliderGo.SetActive(false);
            }
        }

        public GameObject GetTipsData()
        {
            return callback();
        }
    }
}
