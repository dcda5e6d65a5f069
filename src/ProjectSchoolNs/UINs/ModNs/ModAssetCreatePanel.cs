/*
 * Each time it is enabled, shows one button per non-hidden asset type in ModManager's edit-panel
 * table. A pick closes this panel and opens that type's editor with no source asset. The editor's
 * result is forwarded through OnCreateAsset. SetData must supply the mod before a button is
 * clicked.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ModAssetCreatePanel : UIPanelBase
    {
        [SerializeField] private SimpleElementContainerPreset<SimpleContentUI> elementPreset;
        private IMod mod;
        public event Action<IModAsset> OnCreateAsset;

        protected override void OnEnable()
        {
            base.OnEnable();
            using var scope = elementPreset.Container.InitVisibleElementByScope();
            foreach (var (assetType, config) in Singleton<ProjectSchoolNs.ModNs.ModManager>.Instance
                         .ModAssetEditPanelDict)
            {
                if (config.Hide)
                    continue;
                var element = scope.TakeOne();
                element.SetData(TextTable.GetModAssetType(assetType));
                // Elements are reused on each enable, so old listeners are removed to keep exactly
                // one SelectElement call per click.
                element.Btn.onClick.RemoveAllListeners();
                element.Btn.onClick.AddListener(() => SelectElement(assetType));
            }
        }

        public void SetData(IMod mod)
        {
            this.mod = mod;
        }

        private void SelectElement(string assetType)
        {
            // This panel is popped before the editor opens; the subscription below is on the
            // editor, so it still fires afterward.
            PopState();
            if (Singleton<ProjectSchoolNs.ModNs.ModManager>.Instance.TryOpenModAssetEdit(mod, null, assetType,
                    false,out var modAssetEditPanel))
            {
                modAssetEditPanel.OnEditedAsset += (modAsset) => { OnCreateAsset?.Invoke(modAsset); };
            }
        }
    }
}
