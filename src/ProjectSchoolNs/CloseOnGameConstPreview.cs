/*
 * Invokes the inspector-assigned NormalMode event on every frame from Update; Start is empty.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs {
    public class CloseOnGameConstPreview : MonoBehaviour {

        //触发离开时
        public UnityEvent OnPreviewMode; 

        //触发回到游玩场景时
        public UnityEvent NormalMode;

        void Start() {

        }

        void Update()
        {
            NormalMode?.Invoke();
        }
    }




}
