/*
 * Drives one reminder entry for a service map field. SetData binds the field and checks once, then
 * UpdateSlow and Check recompute the shortfall as population minus capacity. The reminder shows
 * only while that number is positive. A click highlights the build panel for the field, and the
 * tooltip is a text object built on request and destroyed through DestoryTipsData.
 */
using TMPro;
using UnityEngine;
using ProjectSchoolNs.UINs.ReminderNs;
using ProjectSchoolNs.WorldNs;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 一种服务或家具资源不够用时的提醒：使用人数超过容量时显示，提示中给出人数与容量，
    /// 点击打开建造面板中能提供它的家具
    /// </summary>
    public class ServiceReminder : ReminderUIBase
    {
        public TextMeshProUGUI counter;
        public UnityEngine.UI.Image icon;

        private MapFieldRuntimeData data;

        public void SetData(MapFieldRuntimeData data)
        {
            this.data = data;
            if (icon && data.Layer)
            {
                icon.sprite = data.Layer.icon;
            }
            Check();
        }

        /// <summary>
        /// 由服务模块分帧调用
        /// </summary>
        public void UpdateSlow()
        {
            Check();
        }

        public override void Check()
        {
            if (data == null)
            {
                return;
            }
            // Negative when there is spare room. For example, 30 users with capacity 25 give 5 and
            // show the reminder, while 20 users give -5, which appears on the counter with the
            // reminder hidden.
            int lack = data.Population - data.capacity;
            if (counter)
            {
                counter.text = lack.ToString();
            }
            ShowReminder = lack > 0;
        }

        public override void OnClick()
        {
            data?.HighlightBuildingPanel();
        }

        public override GameObject GetTipsData()
        {
            if (data == null)
            {
                return null;
            }
            var name = data.Layer ? data.Layer.NameI18n.GetText() : "";
            var str = I18nMgr.GetFormartText("服务不足提醒", "{0}不足：{1}人使用，容量{2}", name, data.Population, data.capacity);
            return TipsUtility.GetTextTips(str);
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }
    }
}
