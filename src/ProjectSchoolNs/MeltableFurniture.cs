/*
 * Makes furniture melt away: progress holds the melt time remaining, starts at duration, drops
 * each frame at a rate set by the local temperature, and the furniture is deleted when it reaches
 * 0. Progress is saved and loaded as text.
 */
using ProjectSchoolNs.WorldNs;
using UnityExtensions.Tween;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 融化的家具部分
    /// </summary>
    public class MeltableFurniture : FurnitureBehaviour
    {
        public TweenPlayer ProgressTween;
        public float duration;
        public AnimationCurve SpeedByTemture;
        public float progress;
        [I18nText] public I18nText overWriteText;

        public override string SavePO()
        {
            return progress.ToString();
        }

        public override void LoadPO(string str)
        {
            // A failed parse leaves progress at 0, so the furniture is deleted on the next update.
            float.TryParse(str, out progress);
        }

        protected override void OnInit()
        {
            base.OnInit();
            progress = duration; 
        }

        void Update()
        {
            // Global temperature, replaced by the room's facility temperature or, failing that,
            // the parent building's when the furniture sits in a room.
            float temperature = Module<TennkiModule>.Instance.Temperature;
            if (CurrentFurniture?.Owner is Zennerix.Map.Room room)
            {
                if (room.facility != null)
                {
                    temperature = room.facility.Temperature;
                }
                else if (room.ParientBuilding != null)
                {
                    temperature = room.ParientBuilding.Temperature;
                }
            }

            if (SpeedByTemture != null)
            {
                // With a curve value of 2 and duration 60, melting takes 30 game seconds.
                progress -= Module<TimeModule>.Instance.GameDeltaTime * SpeedByTemture.Evaluate(temperature);
            }

            if (ProgressTween != null)
            {
                // The tween runs from 0 when fresh to 1 when fully melted.
                ProgressTween.normalizedTime = 1 - progress / duration;
            }

            if (CurrentFurniture!=null&&progress <= 0 && !CurrentFurniture.IsDestroy)
            {
                CurrentFurniture.DeleteFurniture();
            }
        }

        public override System.Type GetUIWidget()
        {
            return typeof(MeltableFurnitureUI);
        }
    }
}
