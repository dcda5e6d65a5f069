/*
 * Routes one on-screen skip control to a queue of SkipHandle registrations in which only the front
 * entry (the oldest still registered) counts: that entry sets the control's visibility every frame
 * and its keep time, and its OnSkip runs on skip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class SkipUIHandler : MonoBehaviour
    {
        [SerializeField]
        private SkipHandler skipHandler;

        private List<SkipHandle> skipHandles = new List<SkipHandle>();

        private void Awake()
        {
            // A skip reaches only the front handle; with an empty queue nothing happens.
            skipHandler.OnSkip += () => 
            {
                if(skipHandles.Count > 0)
                {
                    skipHandles[0].OnSkip?.Invoke();
                }
            };
        }

        private void Update()
        {
            if(skipHandles.Count > 0)
            {
                SkipHandle skipHandle = skipHandles[0];
                this.skipHandler.gameObject.SetActive(skipHandle.Enable);
            }
        }

        public void RegisterSkip(SkipHandle handle)
        {
            if (handle == null)
                return;

            if (skipHandles.Contains(handle))
                return;
            this.skipHandles.Add(handle);
            // The keep time always comes from the front handle, so a later registration does not
            // change it.
            skipHandler.SetKeepTime(skipHandles[0].SkipTime);
        }

        public void UnregisterSkip(SkipHandle handle)
        {
            if (handle == null)
                return;

            // Removing an unregistered handle changes nothing; an empty queue hides the control
            // because Update then stops setting it.
            if (!this.skipHandles.Remove(handle))
                return;
            if(this.skipHandles.Count <= 0)
            {
                this.skipHandler.gameObject.SetActive(false);
                return;
            }
            skipHandler.SetKeepTime(skipHandles[0].SkipTime);
        }
    }

    public class SkipHandle
    {
        public bool Enable;
        public float SkipTime;
        public System.Action OnSkip;
    }
}
