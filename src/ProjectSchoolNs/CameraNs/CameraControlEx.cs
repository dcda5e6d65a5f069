/*
 * Converts between a main camera control's live state and option objects, in both directions.
 * ToOptions and ToSimpleOptions take a snapshot of the control. The SetOptions overloads write an
 * options object back and touch only the entries whose Enable flag is set, so a caller can change
 * just the zoom and leave position and rotation alone. The full options also carry the zoom,
 * rotate and drag permission flags, while the simple options carry only position, rotation and
 * zoom.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.CameraNs
{
    public static class CameraControlEx
    {
        /// <summary>
        /// Position is read from the control's Transform, so the snapshot reflects movement applied
        /// directly to the transform.
        /// </summary>
        public static CameraControlOptions ToOptions(this IMainCameraControl mainCameraControl)
        {
            return new CameraControlOptions()
            {
                Pos = mainCameraControl.Transform.position,
                Rot = mainCameraControl.Rot,
                Zoom = mainCameraControl.Zoom,
                AllowZoom = mainCameraControl.AllowZoom,
                AllowRot = mainCameraControl.AllowRotate,
                AllowDrag = mainCameraControl.AllowDrag,
            };
        }

        public static CameraControlSimpleOptions ToSimpleOptions(this IMainCameraControl mainCameraControl)
        {
            return new CameraControlSimpleOptions()
            {
                Pos = mainCameraControl.Transform.position,
                Rot = mainCameraControl.Rot,
                Zoom = mainCameraControl.Zoom,
            };
        }

        /// <summary>
        /// Each entry is applied on its own, and an entry whose Enable is false leaves the matching
        /// control property unchanged.
        /// </summary>
        public static void SetOptions(this IMainCameraControl mainCameraControl, CameraControlOptions options)
        {
            if (options.Pos.Enable)
            {
                mainCameraControl.Transform.position = options.Pos.Value;
            }

            if (options.Rot.Enable)
            {
                mainCameraControl.Rot = options.Rot.Value;
            }

            if (options.Zoom.Enable)
            {
                // Zoom goes through SetZoom here, not through the Zoom property that
                // CameraModule's archive and event code assign.
                mainCameraControl.SetZoom(options.Zoom.Value);
            }

            if (options.AllowZoom.Enable)
            {
                mainCameraControl.AllowZoom = options.AllowZoom.Value;
            }

            if (options.AllowRot.Enable)
            {
                mainCameraControl.AllowRotate = options.AllowRot.Value;
            }

            if (options.AllowDrag.Enable)
            {
                mainCameraControl.AllowDrag = options.AllowDrag.Value;
            }
        }
        
        /// <summary>
        /// AllowZoom, AllowRotate and AllowDrag are left untouched, because the simple options have
        /// no such entries.
        /// </summary>
        public static void SetOptions(this IMainCameraControl mainCameraControl, CameraControlSimpleOptions options)
        {
            if (options.Pos.Enable)
            {
                mainCameraControl.Transform.position = options.Pos.Value;
            }

            if (options.Rot.Enable)
            {
                mainCameraControl.Rot = options.Rot.Value;
            }

            if (options.Zoom.Enable)
            {
                mainCameraControl.SetZoom(options.Zoom.Value);
            }
        }
    }
}
