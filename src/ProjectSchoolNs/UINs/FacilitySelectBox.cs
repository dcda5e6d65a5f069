/*
 * Wraps a FacilityPanel as a popup list of map facilities that closes itself when the user clicks
 * outside it. SetData stores a target key and a facility getter, registers the box in boxDic under
 * that key and fills the panel. Panel selections are forwarded to OnSelectMapFacilities, and Close
 * removes the box from boxDic after destroying it.
 */
using Zennerix.CommonUI;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FacilitySelectBox : SelectBoxBase
    {
    
        Func<List<MapFacility>> getMapFacilities;
        string titleText = null;
        object target;
 
 
        [Header("FacilitySelectBox")]
        [SerializeField] FacilityPanel panel;
        [SerializeField] RectTransform rect;
        [NonSerialized] public Action<List<MapFacility>> OnSelectMapFacilities;
        [NonSerialized] public Action<FacilityCard, MapFacility> OnSetData;

        private void Awake()
        {
            // Each finished element drag rebuilds the table by running the stored getter again.
            panel.onElementEndDrag += RefreshData;
            panel.OnSelectMapFacilities += OnSelectCharacterCall;
        }
 

        private void OnSelectCharacterCall(List<MapFacility> obj)
        {
            OnSelectMapFacilities?.Invoke(obj);
        }

        public void SetData(object target, Func<List<MapFacility>> getMapFacilities, string titleText = null) {
            // The delegate is copied into the panel here, so OnSetData must be assigned before
            // SetData; a later assignment does not reach the panel until SetData runs again.
            panel.OnSetData = OnSetData;
            this.target = target;
            this.getMapFacilities = getMapFacilities;
            this.titleText = titleText;
            boxDic.Add(target, this);
            RefreshData();

        }
        public override void RefreshData() {
            // The panel receives the getter itself rather than a list, so each refresh reads the
            // current facilities.
            panel.SetData(getMapFacilities,titleText); 
                panel.CanDrag = true;
            panel.tableSelectType = CommonTableBoxV2.TableSelectType.SingleSelect;
            panel.RefreshTable();
        }
        public override void OpenPanel()
        {
            if (!isOpen)
            {
                base.OpenPanel();
                panel.RefreshTable();
   
            }
        }
        private void Update()
        {
            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                if (rect == null)
                {
                    rect = GetComponent<RectTransform>();
                }
                // The mouse position is mapped through the rect's world-to-local matrix and tested
                // against its local rect; any left click landing outside closes and destroys the
                // box.
                var localP = rect.worldToLocalMatrix.MultiplyPoint(Module<InputModule>.Instance.MousePosition);
                if (!rect.rect.Contains(localP))
                {
                    Close();
                }
            }
        }

        public override void Close()
        {
            ClosePanel();
            Helpers.DestroySelf(gameObject);
            boxDic.Remove(target);
        }
    }
}
