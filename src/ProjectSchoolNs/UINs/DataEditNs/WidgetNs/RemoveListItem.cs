/*
 * Turns a click on its remove button into the OnRemove event; the subscriber decides what removal
 * means, since this component removes nothing itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class RemoveListItem : MonoBehaviour
    {
        public event Action OnRemove;

        [SerializeField]
        private Button removeBtn;
        private void Awake()
        {
            removeBtn.onClick.AddListener(OnClickRemove);
        }

        private void OnClickRemove()
        {
            OnRemove?.Invoke();
        }
    }
}
