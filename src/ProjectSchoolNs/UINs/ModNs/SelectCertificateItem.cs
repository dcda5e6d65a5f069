/*
 * Shows one certificate in a selection list. The item keeps the certificate it displays, reports
 * clicks to whatever `OnSelect` handler its owner sets, and shows or hides its selected marker on
 * request.
 */
using System;
using Zennerix.School.CertificateSystem;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class SelectCertificateItem : MonoBehaviour
    {
        public Button SelectBtn;

        public CertificateUIBlock_small Block;

        public GameObject SelectGo;

        [NonSerialized]
        public CertificateData Asset;

        public Action<SelectCertificateItem> OnSelect;

        private void Awake()
        {
            // The listener is added only when a button is assigned, so an item without one never
            // raises `OnSelect`.
            if (SelectBtn)
            {
                SelectBtn.onClick.AddListener(Select);
            }
        }


        /// <summary>
        /// Stores the certificate for the owner to read back in `OnSelect`, and sets the initial
        /// marker state.
        /// </summary>
        public void SetData(CertificateData tag, bool isSelect)
        {
            Asset = tag;
            Block.SetData(tag);
            SelectGo.SetActive(isSelect);
        }

        private void Select()
        {
            OnSelect?.Invoke(this);
        }

        public void SetSelected(bool isSelect)
        {
            SelectGo.SetActive(isSelect);
        }
    }
}
