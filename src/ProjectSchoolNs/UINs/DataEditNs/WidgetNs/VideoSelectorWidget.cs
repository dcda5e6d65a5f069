/*
 * Specialises ValueSelectWidget for a video file path: its select handler opens the Windows file
 * browser. Every SetData call installs a display that treats a null or empty path as empty and
 * shows only the file name, with no icon. A chosen path goes through SetNewData, which raises the
 * base OnValueChanged, and then this class's own OnValueChanged with the path.
 */
using System;
using System.IO;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class VideoSelectorWidget : ValueSelectWidget
    {
        /// <summary>
        /// Separate from the base event of the same name; both fire on a new selection.
        /// </summary>
        public event Action<VideoSelectorWidget, string> OnValueChanged;

        public bool IsValidPath => !string.IsNullOrEmpty(GetCurrentSelectValue<string>()) && File.Exists(GetCurrentSelectValue<string>());

        protected override void Awake()
        {
            base.Awake();
            OnClickSelect += (s) =>
            {
                if (Application.platform == RuntimePlatform.WindowsEditor
                    || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    OpenFileBrowserWindows();
                }
            };
        }

        public override void SetData<T>(T currentSelect)
        {
            this.SetDisplayMethod<string>((str) => string.IsNullOrEmpty(str),
                (str) => (Path.GetFileName(str), null));
            base.SetData(currentSelect);
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = !string.IsNullOrEmpty(GetCurrentSelectValue<string>());
            // File.Exists returns false for null, so an unset path is both unconfigured and
            // invalid.
            return File.Exists(GetCurrentSelectValue<string>());
        }


        /// <summary>
        /// 打开文件浏览器
        /// </summary>
        private void OpenFileBrowserWindows()
        {
            string title = Framework.I18nMgr.GetText("选择视频");
            string currentPath = GetCurrentSelectValue<string>();
            string directory = string.IsNullOrEmpty(currentPath) ? "" : Path.GetDirectoryName(currentPath);
            var paths = TriLibCore.SFB.StandaloneFileBrowser.OpenFilePanel(title, directory,
                new TriLibCore.SFB.ExtensionFilter[] { new(default, "mp4", "avi", "mov", "wmv") }, false);
            if (paths == null || paths.Count <= 0 || !paths[0].HasData)
            {
                UpdateState(true);
                return;
            }
            var newPath = paths[0].Name;
            // Reselecting the current file raises nothing.
            if (GetCurrentSelectValue<string>() == newPath)
            {
                UpdateState(true);
                return;
            }
            // SetNewData reaches the SetData override, so the display method is installed before
            // the refresh.
            SetNewData(newPath);
            OnValueChanged?.Invoke(this, GetCurrentSelectValue<string>());
        }
    }
}
