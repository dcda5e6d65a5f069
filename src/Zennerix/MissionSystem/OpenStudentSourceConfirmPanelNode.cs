/*
 * Opens the local student source confirm panel and fires the OnClose link when that panel is
 * destroyed, or at once when no panel is returned. It calls Activate directly on the connected
 * node.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using System;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Obsolete]
    public class OpenStudentSourceConfirmPanelNode : MissionActionNode
    {
        public MissionActionLink OnClose;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var panel = Module<StudentSourcesModule>.Instance.localStudentSource.OpenConfirmPanelActually();
            // Uses Unity's object truth test, so a destroyed or null panel takes the branch that
            // fires at once.
            if (panel)
            {
                panel.onDestroy += () =>
                {
                    Activate("OnClose");
                };
            }
            else
            {
                Activate("OnClose");
            }
        }
    }
}
