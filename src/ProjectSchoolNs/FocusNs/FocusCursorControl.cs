/*
 * Shows its GameObject while at least one user object holds it, and hides it when the last holder
 * is released. AddUser ignores null users, users ObjectUtility.IsNull flags, and users already
 * held. RemoveUser hides the object only when a removal leaves the set empty.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public abstract class FocusCursorControl : MonoBehaviour
    {
        /// <summary>
        /// Set of current holders. Adding a user twice counts once, so a single RemoveUser releases
        /// it however often it was added.
        /// </summary>
        private HashSet<object> locker = new HashSet<object>();

        public bool Visible
        {
            get => gameObject.activeSelf;
            private set => gameObject.SetActive(value);
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        public void AddUser(object user)
        {
            if (user == null)
            {
                return;
            }

            if (ObjectUtility.IsNull(user))
            {
                return;
            }

            if (!locker.Add(user))
            {
                return;
            }


            Visible = true;
        }

        public void RemoveUser(object user)
        {
            if (user == null)
            {
                return;
            }

            if (!locker.Remove(user))
            {
                return;
            }

            if (locker.Count <= 0)
            {
                Visible = false;
            }
        }
    }
}
