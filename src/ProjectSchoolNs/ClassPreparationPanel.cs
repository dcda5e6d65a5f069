/*
 * Keeps a grid of every class up to date while the panel is enabled. OnEnable subscribes
 * RefreshData to the examination module's preview-result event and fills the grid at once;
 * OnDisable unsubscribes.
 */
using FrameworkNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class ClassPreparationPanel : MonoBehaviour
    {
        public GridView listContainer;

        private void OnEnable()
        {
            Module<ExaminationModule>.Instance.OnRefreshPreviewResult += RefreshData;
            RefreshData();

        }

        void RefreshData()
        {
            listContainer.UpdateContents(Module<OrganizationModule>.Instance.ClassSubModule.ClassList);
        }
        
        
        /// <summary>
        /// Mirrors OnEnable, so a hidden panel is not refreshed and enabling it again does not add
        /// the handler twice.
        /// </summary>
        private void OnDisable()
        {
            Module<ExaminationModule>.Instance.OnRefreshPreviewResult -= RefreshData;    
        }
    }
}
