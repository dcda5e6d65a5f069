/*
 * Queues message boxes and shows one at a time, choosing the highest-priority queued box whose
 * priority reaches the current threshold. The threshold is the largest registered priority reason,
 * floored at 0. Update keeps a mouse reason that jumps to 50 on any button press and then decays,
 * so low-priority boxes wait until input settles. When the shown box closes, its OnClose listener
 * pops the next eligible box at once; otherwise Update retries every frame while nothing is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.UINs
{
    public class MessageBoxHandler : MonoBehaviour
    {
        private struct MessageBoxHandle
        {
            public CommonMessageBox MessageBox;
            public float Priority;
        }
        
        const float mousePriority = 50;
        const string mouseKey = "MOUSE";

        readonly Dictionary<string, float> priorityReason = new Dictionary<string, float>();
        readonly List<MessageBoxHandle> messageBoxHandles = new List<MessageBoxHandle>();

        [SerializeField] Transform root;
        float maxPriority;
        CommonMessageBox currentBox;

        public void RegisterPriorityReason(string priorityType, float priority)
        {
            priorityReason[priorityType] = priority;
        }

        public void UnregisterPriorityReason(string priorityType)
        {
            priorityReason.Remove(priorityType);
        }

        public void AddMessageBox(CommonMessageBox messageBox, float priority)
        {
            // The box is parented without keeping its world position and stays hidden until this
            // handler shows it.
            messageBox.transform.SetParent(root, false);
            messageBox.gameObject.SetActive(false);
            messageBoxHandles.Add(new MessageBoxHandle { MessageBox = messageBox, Priority = priority });
        }

        private void ShowMaxPriorityMessageBox()
        {
            if (messageBoxHandles.Count <= 0)
            {
                return;
            }

            RefreshMaxPriority();
            int maxIndex = -1;
            for (var i = 0; i < messageBoxHandles.Count; i++)
            {
                var messageBoxHandle = messageBoxHandles[i];
                // Boxes below the threshold stay queued; a box equal to it is eligible.
                if (messageBoxHandle.Priority < maxPriority)
                {
                    continue;
                }

                // The strict comparison keeps the earliest of equal priorities, so ties show in
                // the order they were added.
                if (maxIndex < 0 || messageBoxHandles[maxIndex].Priority < messageBoxHandle.Priority)
                {
                    maxIndex = i;
                }
            }

            // No message box can be popped.
            if (maxIndex < 0)
            {
                return;
            }

            var maxMessageBox = messageBoxHandles[maxIndex];
            messageBoxHandles.RemoveAt(maxIndex);
            ShowMessageBox(maxMessageBox.MessageBox);
        }

        private void ShowMessageBox(CommonMessageBox messageBox)
        {
            // Moving the handler last among its siblings draws the shown box above them.
            this.transform.SetAsLastSibling();
            currentBox = messageBox;
            currentBox.OnClose.AddListener(OnCloseMessageBox);
            currentBox.gameObject.SetActive(true);
            currentBox.OpenPanel();
        }

        private void OnCloseMessageBox()
        {
            if (currentBox == null)
            {
                return;
            }

            // Unsubscribing before clearing means this box no longer calls the handler once it is
            // done.
            currentBox.OnClose.RemoveListener(OnCloseMessageBox);
            currentBox = null;
            ShowMaxPriorityMessageBox();
        }

        public float RefreshMaxPriority()
        {
            // Starting at 0 means negative reasons never lower the threshold.
            maxPriority = 0;
            foreach (var (_, reasonPriority) in priorityReason)
            {
                if (reasonPriority > maxPriority)
                {
                    maxPriority = reasonPriority;
                }
            }

            return maxPriority;
        }

        private void Update()
        {
            InputModule inputData = Module<InputModule>.Instance;
            if (inputData != null && inputData.AnyButtonDown)
            {
                priorityReason[mouseKey] = mousePriority;
            }
            else if (priorityReason.TryGetValue(mouseKey, out var priority) && priority > 0)
            {
                // The value decays at 50 per second of unscaled time, so it reaches 0 one second
                // after the last press. For example, 0.4 s after a press it is 30, and a box of
                // priority 30 becomes eligible. Once it hits 0, the entry stays at 0.
                priority = Mathf.Clamp(priority - mousePriority * Time.unscaledDeltaTime, 0, mousePriority);
                priorityReason[mouseKey] = priority;
            }

            // The mouse decay runs before this check, so it continues even while a box is shown.
            if (messageBoxHandles.Count <= 0 || currentBox != null)
            {
                return;
            }

            // 尝试弹出消息框
            ShowMaxPriorityMessageBox();
        }

        public bool IsDisplayingMessageBox()
        {
            return currentBox != null;
        }

        public void CloseMessageBox(bool force)
        {
            if (currentBox == null)
            {
                return;
            }

            if (force || currentBox.CanClose)
            {
                currentBox.ClosePanel();
            }
        }
    }
}
