/*
 * On enable, looks up the GameObjects registered under each configured alias and opens the
 * BaseFocusPanel on each as an Overlay sub-layer of that entry's layer, remembering the opened
 * panels. On disable, it closes exactly those remembered panels on the same layer. The Panels list
 * is runtime state that is rebuilt on each enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [Serializable]
    [AddComponentMenu("FC/SyncActiveAliasFocusPanelFC")]
    public class SyncActiveAliasFocusPanelFC : FocusController
    {
        [SerializeField]
        private AliasPanel[] aliasPanels;

        protected override void OnEnableController()
        {
            base.OnEnableController();
            foreach (AliasPanel aliasPanel in aliasPanels)
            {
                // Clearing first drops panels from the previous enable, so they are not closed
                // twice and do not linger after the alias changes.
                aliasPanel.Panels?.Clear();
                // 检查Alias是否为空或null，如果是则跳过
                if (string.IsNullOrEmpty(aliasPanel.Alias))
                {
                    continue;
                }
                
                if (!FocusComponentAlias.AliasDict.TryGetValue(aliasPanel.Alias, out List<GameObject> gos))
                {
                    continue;
                }
                foreach (GameObject item in gos)
                {
                    // GameObjects without a BaseFocusPanel are skipped. The list is created
                    // lazily, so an entry that never matched a panel keeps Panels null and is
                    // skipped on disable.
                    if (!item.TryGetComponent<BaseFocusPanel>(out var baseFP))
                    {
                        continue;
                    }
                    (aliasPanel.Panels ??= new()).Add(baseFP);
                    baseFP.Open(aliasPanel.LayerType, FocusContainerSubLayerType.Overlay);
                }
            }
        }

        protected override void OnDisableController()
        {
            foreach (AliasPanel aliasPanel in aliasPanels)
            {
                if (aliasPanel.Panels == null)
                {
                    continue;
                }
                foreach (BaseFocusPanel panel in aliasPanel.Panels)
                {
                    // Unity's bool check skips panels that were destroyed after being opened.
                    if (panel)
                    {
                        panel.Close(aliasPanel.LayerType, FocusContainerSubLayerType.Overlay);
                    }
                }
            }
            base.OnDisableController();
        }

        [Serializable]
        private class AliasPanel
        {
            public string Alias;
            [SerializeField]
            public FocusContainerLayerType LayerType;

            public List<BaseFocusPanel> Panels { get; set; }
        }
    }
}
