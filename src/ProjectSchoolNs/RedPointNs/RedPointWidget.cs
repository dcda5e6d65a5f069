/*
 * A component that listens to one red point name through RedPointManager and renders its count
 * with the RedPointView it holds. It registers on enable, and unregisters on disable or when
 * NodeFullName changes. The Obsolete attribute directs callers to RedPointDisplay.
 */
using System;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.RedPointNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.RedPointNs
{
    [Obsolete("使用 RedPointDisplay")]
    public class RedPointWidget : MonoBehaviour
    {
        [SerializeField] [Header("红点监听的节点全名")]
        private string nodeFullName;

        public RedPointView RedPointView;

        /// <summary>
        /// Takes as target the first Transform, in GetComponentsInChildren order and including this
        /// object, whose name contains "RedPoint". It then takes the first TextMeshProUGUI under
        /// that target as numText.
        /// </summary>
        private void AutoCollect()
        {
            foreach (Transform comp in GetComponentsInChildren<Transform>()) {
                if (comp.name.Contains("RedPoint")) {
                    RedPointView.target = comp.gameObject;
                    break;
                }
            }

            if (RedPointView.target != null)
                RedPointView.numText = RedPointView.target.GetComponentInChildren<TextMeshProUGUI>();
        }

        public string NodeFullName
        {
            get => nodeFullName;
            set {
                if (nodeFullName == value) return;

                UnRegister();
                nodeFullName = value;
                Register();
            }
        }

        public void UpdateNum()
        {
            // Reads only the Number count through GetRedPointNumber, not the holder count that
            // listener updates use.
            RedPointView.UpdateState(nodeFullName);
        }

        protected virtual void OnEnable()
        {
            Register();
        }

        protected virtual void OnDisable()
        {
            UnRegister();
        }

        private void Register()
        {
            if (string.IsNullOrEmpty(nodeFullName)) {
                // An empty name shows zero and registers nothing.
                RedPointView.UpdateState(0);
                return;
            }

            RedPointView.UpdateState(Singleton<RedPointManager>.Instance.AddListener(nodeFullName, OnPointNumChanged));
        }

        private void UnRegister()
        {
            Singleton<RedPointManager>.Instance.RemoveListener(nodeFullName, OnPointNumChanged);
        }

        private void OnPointNumChanged(IRedPointHolder node)
        {
            RedPointView.UpdateState(node);
        }
    }
}
