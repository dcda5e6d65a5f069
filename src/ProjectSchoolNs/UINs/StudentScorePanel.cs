/*
 * A panel that spreads one school exam result across several named sub-pages and shows one
 * sub-page at a time. SetData switches the live tab and the empty-state object, then passes the
 * result to every part page. Each of those calls is wrapped, so one page's exception is logged and
 * the rest still run. ShowElement activates the pages whose PageName equals the given path and
 * deactivates all others. ExamPerformancePartPage is the abstract base these pages extend.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.OrganizationalNs;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.UINs
{
    public class ExamPerformancePanel : UIPanelBase, IUITreeElement
    {
        public UnityExtensions.Tween.TweenPlayer mainTween;
        public GameObject NoStudentObject;
        public TabTitle liveTab;
        [SerializeField]
        private ExamPerformancePartPage[] partPages;
        public void SetData(SchoolExamResult schoolExamResult)
        {
            // The live tab shows only while at least one live user is registered in
            // LiveGamePlayModule.
            liveTab.gameObject.SetActive(Module<LiveGamePlayModule>.Instance.GuidLiveUserDict.Count > 0);
            // Part pages are still filled when TotalCount is 0; only the main content and the
            // no-student object switch.
            mainTween.gameObject.SetActive(schoolExamResult.TotalCount > 0);
            NoStudentObject.SetActive(schoolExamResult.TotalCount <= 0);
			for (int i = 0; i < partPages.Length; i++)
            {
                try
                {
					partPages[i].SetData(schoolExamResult);
				}
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void ShowElement(string path)
        {
            for (int i = 0; i < partPages.Length; i++)
            {
                // This is an exact string match: if no PageName equals path every page is hidden,
                // and pages sharing one name are shown together.
                partPages[i].gameObject.SetActive(partPages[i].PageName == path);
            }
        }
    }

    public abstract class ExamPerformancePartPage : MonoBehaviour
    {
        /// <summary>
        /// The key that ShowElement compares against its path to pick the visible page.
        /// </summary>
        public string PageName;
        public abstract void SetData(SchoolExamResult schoolExamResult);
    }
}
