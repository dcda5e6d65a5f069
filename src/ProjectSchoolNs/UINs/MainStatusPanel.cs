/*
 * Status panel holding the clock, time control, calendar and weather widgets; it shows a message
 * after each autosave and opens the milestone panel.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.UINs.ChallengeNs;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class MainStatusPanel : UIPanelBase, IEventListener
    {
        public ClockWidgetUI ClockWidgetUI;
        public TimeControlWidgetUI TimeControlWidgetUI;
        public CalendarmWidgetUI CalendarmWidgetUI;
        public WeatherWidgetUI WeatherWidgetUI;

        protected override void Start()
        {
            base.Start();
            EventHelper.Register<GameLogicEvent>(this, GameLogicEvent.OnAutoSavedGame, OnAutoSavedGame);
        }
        protected override void OnDestroy()
        {
            // Unregistering on destroy pairs with registering on Start, so the handler stays
            // active while the panel is disabled.
            EventHelper.Unregister<GameLogicEvent>(this, GameLogicEvent.OnAutoSavedGame, OnAutoSavedGame);
            base.OnDestroy();
        }
        private void OnAutoSavedGame()
        {
            CommonMessageBox.NewSoftMessageBoxV2("系统".I18N(), "自动保存完成".I18N());
        }


        public void OpenMileStonePanel()
        {
            OpenMileStonePanel2();
        }

        public MileStonePanel OpenMileStonePanel2()
        {
            // A milestone panel that is already the current state is returned as it is; otherwise
            // the stack is cleared and a new one is created on the top UI layer and pushed.
            if (UI_Main.Instance.currentState is MileStonePanel stone)
            {
                return stone;
            }
            UI_Main.Instance.PopAllStates();
            var milePanel = Zennerix.ObjectTable.GetUIDataInstanceComponment<MileStonePanel>("MileStonePanel", UILayer.TopUI);
            UI_Main.Instance.PushState(milePanel);
            return milePanel;
        }
    }
}
