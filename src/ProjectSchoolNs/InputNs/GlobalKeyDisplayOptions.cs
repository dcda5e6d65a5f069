/*
 * Per-component options for joining a GlobalKeyDisplay type: Register and Unregister do nothing
 * unless RegisterToGlobal is set and Type is non-empty.
 */
using System;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs
{
    [Serializable]
    public class GlobalKeyDisplayOptions
    {
        public bool RegisterToGlobal = false;

        public String Type;

        public void Register(IActionBindHolder actionBindHolder)
        {
            if (!RegisterToGlobal) return;
            // Changing these settings between the two calls can leave a holder registered, since
            // Unregister checks them the same way.
            if (string.IsNullOrEmpty(Type)) return;
            GlobalKeyDisplay.Register(Type, actionBindHolder);
        }

        public void Unregister(IActionBindHolder actionBindHolder)
        {
            if (!RegisterToGlobal) return;
            if (string.IsNullOrEmpty(Type)) return;
            GlobalKeyDisplay.Unregister(Type, actionBindHolder);
        }
    }
}
