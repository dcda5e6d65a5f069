/*
 * Shows a selectable list of every certificate node found in the configured certificate graphs,
 * starting from a given set of selected ids, and hands the chosen ids back when confirmed. SetData
 * has to run first. It stores the callback, seeds the selected-id set, rebuilds the id lookup and
 * the ordered list from each graph that loads, and binds one item per certificate. Clicking an
 * item toggles its id and refreshes the count label. Confirm pops the panel and passes the ids
 * sorted by their position in the loaded list.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CertificateSelectPanel : UIPanelBase
    {
        [SerializeField] private SimpleElementContainerPreset<SelectCertificateItem> certificateContainerPreset;
        [SerializeField] private TMP_Text selectCountTxt;
        [SerializeField] private Button confirmBtn;
        
        private readonly List<CertificateData> certificateDatas=new();
        private readonly Dictionary<long ,CertificateData> dict=new();
        private HashSet<long> uniqueDatas = new HashSet<long>();

        public System.Action<List<long>> OnConfirm;

        protected override void Awake()
        {
            base.Awake();
            confirmBtn.onClick.AddListener(OnClickConfirm);
        }

        private void OnClickConfirm()
        {
            PopState();
            // Ids with no loaded certificate get sort key 0, which is the same as the first
            // certificate's key. OrderBy is stable, so ties keep the set's enumeration order.
            // Example: loaded order A, B, C and selected {C, A} gives [A, C].
            OnConfirm?.Invoke(uniqueDatas.OrderBy(t=>dict.TryGetValue(t, out var b)?certificateDatas.IndexOf(b):0).ToList());
        }

        public void SetData(IEnumerable<long> datas,System.Action<List<long>> onConfirm)
        {
            OnConfirm = onConfirm;
            uniqueDatas.Clear();
            // Incoming ids that match no graph node stay in the set, so they count in the label
            // and are returned on confirm. Duplicate ids collapse.
            uniqueDatas.AddRange(datas);
            dict.Clear();
            certificateDatas.Clear();
            foreach (var path in Framework.ConfigMgr.GetConfig<CultivationModuleConfig>().CertificateGraphPaths)
            {
                var graph = Framework.AssetMgr.LoadAsset<CertificateGraph>(path.Path);
                if(!graph)
                    continue;
                foreach (var xNode in graph.nodes)
                {
                    if(xNode is not CertificateData data || !data)
                        continue;
                    // If two graphs share an Id, the lookup keeps the later node, but the list
                    // keeps both, so two items are shown.
                    dict[data.Id] = data;
                    certificateDatas.Add(data);
                }
            }

            using var scope = certificateContainerPreset.Container.InitVisibleElementByScope();
            foreach (var data in certificateDatas)
            {
                var item= scope.TakeOne();
                item.OnSelect = OnSelectItem;
                item.SetData(data, uniqueDatas.Contains(data.Id));
            }
            UpdateSelectCount();
        }

        private void OnSelectItem(SelectCertificateItem item)
        {
            var cert = item.Asset;
            // Remove returns false when the id was absent, so a single call either drops or adds
            // the id, toggling it.
            if (!uniqueDatas.Remove(cert.Id))
                uniqueDatas.Add(cert.Id);
            item.SetSelected(uniqueDatas.Contains(cert.Id));
           
            UpdateSelectCount();
        }

        void UpdateSelectCount()
        {
            var text = Framework.I18nMgr.GetFormartText("已选择的证书数量", "已选择证书<color=#A8661C><size=28> {0} </size></color>个",
                uniqueDatas.Count);
            selectCountTxt.text = text;
        }
    }
}
