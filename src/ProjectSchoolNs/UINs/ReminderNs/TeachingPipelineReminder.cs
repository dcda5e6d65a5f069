/*
 * Polls teaching pipelines on a frame schedule and shows the reminder while any pipeline reports
 * an error. Each check also invokes the module's completion event if any pipeline is error-free.
 * Clicking opens the course panel on the first pipeline in error, and the badge moves to the dark
 * room after its hide tween runs back.
 */
using System.Linq;
using FrameworkNs;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class TeachingPipelineReminder : ReminderUIBase
    {
        public override void Awake()
        {
            base.Awake();
            ReminderTween.onBackArrived += PutInDarkRoom;
        }

        private void Update()
        {
            // Runs every 67 frames at remainder 31, on a different frame from the research
            // reminder's remainder 37.
            if (UnityEngine.Time.frameCount % 67 == 31)
            {
                Check();
            }
        }

        public override void DestoryTipsData(UnityEngine.GameObject destoryObject)
        {
        }

        public override UnityEngine.GameObject GetTipsData()
        {
            return null;
        }

        public override void Check()
        {
            ShowReminder = Module<TeachingPipelineModule>.Instance.pipelines.Any(p => p.IsError(out _, out var _));
            if (Module<TeachingPipelineModule>.Instance.pipelines.Any(p => !p.IsError(out _, out var _)))
            {
                Module<TeachingPipelineModule>.Instance.onPipelineComplete?.Invoke();
            }
        }

        public override void OnClick()
        {
            var pipeline = Module<TeachingPipelineModule>.Instance.pipelines.FirstOrDefault(p => p.IsError(out _, out _));
            if (pipeline == null) return;

            UI_Main.Instance.CoursePanel.OpenTeachingPipeline(pipeline);
        }
    }
}
