using System;
using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// Runs its actions whenever all of its conditions hold: once when enabled, then each time a
    /// condition reports that it may have become true.
    /// </summary>
    public class SimpleConditionHandler : MonoBehaviour
    {
        public interface ICondition
        {
            /// <summary>
            /// Starts watching; notifyCompleted is called when the condition may now hold.
            /// </summary>
            void Init(Action notifyCompleted);

            void Dispose();

            bool Check();
        }

        public interface IAction
        {
            void Do();
        }

        [SerializeReference]
        private ICondition[] conditions = Array.Empty<ICondition>();

        [SerializeReference]
        private IAction[] actions = Array.Empty<IAction>();

        private void OnEnable()
        {
            foreach (var condition in conditions)
            {
                condition?.Init(Evaluate);
            }
            Evaluate();
        }

        private void OnDisable()
        {
            foreach (var condition in conditions)
            {
                condition?.Dispose();
            }
        }

        private void Evaluate()
        {
            foreach (var condition in conditions)
            {
                if (condition != null && !condition.Check())
                {
                    return;
                }
            }
            foreach (var action in actions)
            {
                action?.Do();
            }
        }
    }
}
