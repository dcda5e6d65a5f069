/*
 * File-path selector that opens a native file dialog on Windows, stores the chosen path as its
 * selected value and shows only the file name. Validity requires the file to exist on disk, while
 * any non-empty path counts as configured.
 */
using System;
using System.IO;
using FrameworkNs;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class CommonFileSelectorWidget : ValueSelectWidget
    {
        public string[] ExtensionFilter;
        public event Action<CommonFileSelectorWidget, string> OnValueChanged;

        public bool IsValidPath
        {
            get
            {
                var path = GetCurrentSelectValue<string>();
                return !string.IsNullOrEmpty(path) && File.Exists(path);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Only the Windows editor and player open the dialog; on other platforms this handler
            // does nothing.
            OnClickSelect += _ =>
            {
                if (Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    OpenFileBrowserWindows();
                }
            };
        }
        public override void SetData<T>(T currentSelect)
        {
            // The display shows just the file name, e.g. the path C:\data\a.obj displays as a.obj.
            this.SetDisplayMethod<string>(string.IsNullOrEmpty, str =>
            {
                var fileName = Path.GetFileName(str);
                return (fileName, null);
            });
            base.SetData(currentSelect);
        }
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            var value = GetCurrentSelectValue<string>();
            // A non-empty path to a missing file counts as configured but invalid; File.Exists
            // also returns false for null.
            hasBeenConfigured = !string.IsNullOrEmpty(value);
            return File.Exists(value);
        }
        private void OpenFileBrowserWindows()
        {
            var filterPath = Framework.I18nMgr.GetText("选择文件");
            var originPath = GetCurrentSelectValue<string>();
            var directory = string.IsNullOrEmpty(originPath) ? "" : Path.GetDirectoryName(originPath);
            var filters = new TriLibCore.SFB.ExtensionFilter[] { new TriLibCore.SFB.ExtensionFilter(null, ExtensionFilter) };
            // Single selection; the starting folder is that of the current path, or empty when
            // none is set.
            var paths = StandaloneFileBrowser.OpenFilePanel(filterPath, directory, filters, false);
            // A cancelled or empty result keeps the old value and only refreshes the state.
            if (paths == null || paths.Count <= 0 || !paths[0].HasData)
            {
                UpdateState(true);
                return;
            }

            var last = paths[0].Name;
            // Picking the same file again refreshes the state but raises no OnValueChanged.
            if (GetCurrentSelectValue<string>() == last)
            {
                UpdateState(true);
                return;
            }

            SetNewData(last);
            OnValueChanged?.Invoke(this, GetCurrentSelectValue<string>());
        }
    }
}
