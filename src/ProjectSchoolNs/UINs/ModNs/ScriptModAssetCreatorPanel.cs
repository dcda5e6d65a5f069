/*
 * Edits a script mod asset whose only field is the entry path of a DLL, chosen with a file dialog
 * and written back on each change. Before saving, the loaded assembly is released so the file on
 * disk can be replaced.
 */
using System;
using System.IO;
using FrameworkNs;
using FrameworkNs.UINs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ScriptModAssetCreatorPanel : ModAssetEditPanelBase<ScriptModAsset.Creator>
    {
        [SerializeField] private ValueSelectWidget scriptWidget;

        protected override void OnInit()
        {
            base.OnInit();

            // The null-conditional skips all binding when no data handle is returned for the
            // widget.
            this.TakeDataHandle(scriptWidget)?
                .ResetEdit((data, widget) =>
                {
                    widget.SetData(data.EntryPath);
                })
                .HandleWidget(w =>
                {
                    // The widget shows only the file name of the stored path.
                    w.SetDisplayMethod<string>(string.IsNullOrEmpty, t => (Path.GetFileName(t), null));
                    w.OnClickSelect += widget =>
                    {
                        string title = I18nMgr.GetText("选择文件");
                        string directory = Path.GetDirectoryName(w.GetCurrentSelectValue<string>());
                        // Opens a single-file dialog filtered to dll, starting in the folder of
                        // the current path. Choosing the same path again returns without raising a
                        // change.
                        var ret = StandaloneFileBrowser.OpenFilePanel(title, directory, "dll", false);
                        if (ret != null && ret.Count > 0 && ret[0].HasData)
                        {
                            string path = ret[0].Name;
                            if (w.GetCurrentSelectValue<string>() == path)
                            {
                                return;
                            }

                            w.SetNewData(path);
                        }
                    };
                    w.OnValueChanged += widget => { this.data.EntryPath = widget.GetCurrentSelectValue<string>(); };
                });
        }

        protected override void BeforeSaveModAsset()
        {
            base.BeforeSaveModAsset();

            //释放程序集，防止files in use无法替换
            try
            {
                (modAsset as ScriptModAsset)?.DisposeAssembly();
            }
            catch (Exception e)
            {
                // A failed release is only logged, so saving continues.
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
