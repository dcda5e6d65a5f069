/*
 * Relays interaction reports: callers report when an interactor starts or ends an interaction with
 * an interactable, and the module forwards each report to its start or end event subscribers. A
 * report made with no subscribers does nothing.
 */
using FancyScrollView;
using FrameworkNs;
using JetBrains.Annotations;
using ProjectSchoolNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.InteractiveNs
{
    public class InteractiveModule : Module<InteractiveModule>
    {
        public event InteractiveEvent OnStartInteractive;

        public event InteractiveEvent OnEndInteractive;

        public void ReportStartInteractive(IInteractor interactor,IInteractable interactable)
        {
            OnStartInteractive?.Invoke(interactor, interactable);
        }

        public void ReportInteractiveResult(IInteractor interactor, IInteractable interactable)
        {
            OnEndInteractive?.Invoke(interactor, interactable);
        }
    }

}
