/*
 * Shows one button per instrument config in MusicEditorModule and rebuilds them each time the
 * panel is enabled. Clicking a button pops this panel's state and then passes that config to
 * OnSelect.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.MusicEditorNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class CommonMessageBoxMusicInstrumentsSelect : UIPanelBase
    {
        [SerializeField] private Transform root;
        [SerializeField] private CommonButton prefab;
        public Action<InstrumentalConfig> OnSelect { get; set; }

        private SimpleElementContainer<CommonButton> elements;

        protected override void OnEnable()
        {
            base.OnEnable();
            RefreshUI();
        }

        private void RefreshUI()
        {
            elements ??= new SimpleElementContainer<CommonButton>(prefab, root);
            using var _ = elements.InitVisibleElementByScope();
            foreach (var instrumentalConfig in Module<MusicEditorModule>.Instance.InstrumentalConfigDic.Values)
            {
                var element = _.TakeOne(true);
                element.SetData(instrumentalConfig.Name.GetText(), instrumentalConfig.icon, () =>
                {
                    PopState();
                    // OnSelect is read at click time, so a caller may set it after enabling the
                    // panel; when it is null, the click only pops the state.
                    OnSelect?.Invoke(instrumentalConfig);
                });
            }
        }
    }
}
