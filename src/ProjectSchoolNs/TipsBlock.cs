/*
 * Tooltip source component. Tipsable reports whether any content exists. GetTipsData builds the
 * tooltip object from the getTipsObject callback first; otherwise, by tipsType, it builds text
 * (the override string before the localized text) or a copy of UIData. DestoryTipsData disposes of
 * that object through DestoryTipsObject, or through Destroy when no callback is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs
{
    public class TipsBlock : MonoBehaviour, I_Tipsable
    {
        [PostI18nText]
        public string OverrideTipsData
        {
            get;
            set;
        }

        public enum TipsType
        {
            text,
            uipanel
        }

        public bool Tipsable => tipsDataI18n.IsValid || !string.IsNullOrEmpty(OverrideTipsData) || getTipsObject != null;

        public TipsType tipsType;
        /// <summary>
        /// Marked Obsolete with error set to true, so any code use fails to compile, while the
        /// hidden serialized value is still kept.
        /// </summary>
        [Obsolete("",true)]
        [HideInInspector]
        [SerializeField]
        string tipsData;
        [Multiline]
        [SerializeField]
        I18nText tipsDataI18n;
        public GameObject UIData;

        public void DestoryTipsData(GameObject destoryObject)
        {
            if (DestoryTipsObject != null)
            {
                DestoryTipsObject?.Invoke(destoryObject);
            }
            else
            {
                Destroy(destoryObject);
            }
        }

        public GameObject GetTipsData()
        {
            if (getTipsObject != null)
            {
                return getTipsObject?.Invoke();
            }

            switch (tipsType)
            {
                case TipsType.text:
                    return TipsUtility.GetTextTips(string.IsNullOrEmpty(OverrideTipsData) ? tipsDataI18n.GetText() : OverrideTipsData);
                case TipsType.uipanel:
                    return Instantiate(UIData);

            }
            return null;
        }

        public Func<GameObject> getTipsObject;

        public Action<GameObject> DestoryTipsObject;

    }
}
