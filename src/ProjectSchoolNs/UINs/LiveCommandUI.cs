/*
 * Scrolls a list of live-stream commands on a loop. When the object is enabled, it gives the table
 * three callbacks: one for the row count, one to build rows and one to destroy them. Each frame
 * after that, it moves the scrollbar toward 1 at a speed set by the number of commands. Once the
 * bar reaches 1, it stays there for topWaitTime seconds of unscaled time and then snaps back to 0.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CommonUI;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class LiveCommandUI : MonoBehaviour
    {
        public CommonTableBoxV2 table;
        public Sprite icon;
        public Scrollbar bar;
        public float topWaitTime = 5F;
        public float SpeedMul;

        public float currenttopWaitTime;

        private void Update()
        {
            // Each frame adds unscaledDeltaTime / (SpeedMul * count) to the bar, so one full pass
            // takes about SpeedMul * count seconds. For example, SpeedMul 2 with 10 commands gives
            // 20 seconds. Unscaled time keeps the list scrolling while game time is paused or
            // slowed.
            bar.value = Mathf.MoveTowards(bar.value, 1, Time.unscaledDeltaTime / (SpeedMul * getTotalElementCount()));
            if (bar.value >= 1)
            {
                bar.value = 1;
                // The dwell timer only runs while the bar is at the end. It resets together with
                // the bar, so each cycle waits the full topWaitTime.
                currenttopWaitTime += Time.unscaledDeltaTime;
                if (currenttopWaitTime > topWaitTime)
                {
                    bar.value = 0;
                    currenttopWaitTime = 0;
                }
            }
        }

        private int getTotalElementCount()
        {
            return Module<ProjectSchoolNs.LiveNs.LiveGamePlayModule>.Instance.Config.CommandConfigs.Count;
        }

        ICommonUIElement onBuildElement(int index)
        {
            var element = ObjectTable.GetUIDataInstanceComponment<Zennerix.CommonUI.CommonUIContentBlock>("直播弹幕Block", UILayer.MiddleUI);
            var commandConfig = Module<ProjectSchoolNs.LiveNs.LiveGamePlayModule>.Instance.Config.CommandConfigs[index];
            // Each row shows the command's first localized text and its score change, formatted by
            // TextUtil.AddOrMinus.
            element.SetData(icon, commandConfig.commandText[0].GetText(), TextUtil.AddOrMinus(commandConfig.ModifyScore));
            // For commands that change no score, the parent of the block's content is hidden, so
            // the zero score is not shown.
            if (commandConfig.ModifyScore == 0)
            {
                element.Content.transform.parent.gameObject.SetActive(false);
            }
            return element;
        }

        void onDestoryElement(ICommonUIElement element)
        {
            var component = element as Component;
            if (component != null)
                component.gameObject.DestroySelf();
        }

        private void OnEnable()
        {
            // Re-registering and refreshing on every enable rebuilds the rows from whatever the
            // current command config holds.
            table.SetData(getTotalElementCount, onBuildElement, onDestoryElement);
            table.RefreshTable();
        }

    }
}
