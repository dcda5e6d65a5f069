/*
 * Polls the technology module on a frame schedule and shows the reminder while it reports current
 * research as slow. Clicking opens the technology panel, and once the hide tween has run back the
 * badge moves to the dark room.
 */
using FrameworkNs;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class ResearchSlowReminder : ReminderUIBase
    {
        public override void Awake()
        {
            base.Awake();
            ReminderTween.onBackArrived += PutInDarkRoom;
        }

        private void Update()
        {
            // Runs once every 67 frames, on frames whose remainder is 37.
            if (UnityEngine.Time.frameCount % 67 == 37)
            {
                Check();
            }
        }

        public override void Check()
        {
            ShowReminder = Module<TechnologyModule>.Instance.IsCurrentSlow();
        }

        public override void DestoryTipsData(UnityEngine.GameObject destoryObject)
        {
        }

        public override UnityEngine.GameObject GetTipsData()
        {
            return null;
        }

        public override void OnClick()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
        }
    }
}
