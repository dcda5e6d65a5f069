// Stand-in for the UnityExtensions add-on: states, a state machine, and the stack state machine used for UI panels (components pushed and popped).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityExtensions
{
    public interface IState
    {
        void OnEnter();
        void OnExit();
        void OnUpdate(float deltaTime);
    }

    public interface IStackState : IState
    {
        void OnPush();
        void OnPop();
    }

    // A state set up in the inspector: its events run on enter and exit.
    [Serializable]
    public class State : IState
    {
        public UnityEvent onEnter = new UnityEvent();
        public UnityEvent onExit = new UnityEvent();

        public void OnEnter() => onEnter?.Invoke();
        public void OnExit() => onExit?.Invoke();
        public void OnUpdate(float deltaTime) { }
    }

    // Setting currentState exits the old state, then enters the new one.
    public class StateMachine<T> where T : class, IState
    {
        T _current;

        public T currentState
        {
            get => _current;
            set
            {
                if (ReferenceEquals(_current, value)) return;
                _current?.OnExit();
                _current = value;
                _current?.OnEnter();
            }
        }
    }

    // Push: the old top exits, the new state is pushed then entered. Pop: the top exits and is popped, the one under it enters.
    public class StackStateMachine<T> where T : class, IStackState
    {
        readonly List<T> stack = new List<T>();

        public int stateCount => stack.Count;

        public T currentState => stack.Count > 0 ? stack[stack.Count - 1] : null;

        public void PushState(T state)
        {
            currentState?.OnExit();
            stack.Add(state);
            state.OnPush();
            state.OnEnter();
        }

        public T PopState()
        {
            var top = currentState;
            if (top == null) return null;
            top.OnExit();
            stack.RemoveAt(stack.Count - 1);
            top.OnPop();
            currentState?.OnEnter();
            return top;
        }

        public void PopAllStates()
        {
            while (stack.Count > 0) PopState();
        }

        public bool Contains(T state) => stack.Contains(state);

        public void OnUpdate(float deltaTime) => currentState?.OnUpdate(deltaTime);
    }

    public abstract class BaseStackStateComponent : MonoBehaviour, IStackState
    {
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void OnUpdate(float deltaTime) { }
        public virtual void OnPush() { }
        public virtual void OnPop() { }
    }

    // A component state whose events run on push and pop.
    public class StackStateComponent : BaseStackStateComponent
    {
        public event Action onPush;
        public event Action onPop;

        public override void OnPush() => onPush?.Invoke();
        public override void OnPop() => onPop?.Invoke();
    }

    // A component holding a stack of component states; the top state is updated each frame. OnPush/OnPop run after each push/pop.
    public class StackStateMachineComponent : MonoBehaviour
    {
        readonly StackStateMachine<BaseStackStateComponent> machine = new StackStateMachine<BaseStackStateComponent>();

        public int stateCount => machine.stateCount;

        public BaseStackStateComponent currentState => machine.currentState;

        public void PushState(BaseStackStateComponent state)
        {
            machine.PushState(state);
            OnPush();
        }

        public void PopState()
        {
            if (machine.PopState() != null) OnPop();
        }

        // Pops down to the given state, that state included; nothing if it is not on the stack.
        public void PopState(BaseStackStateComponent state)
        {
            while (machine.Contains(state)) PopState();
        }

        public void PopAllStates()
        {
            while (machine.stateCount > 0) PopState();
        }

        public virtual void OnPush() { }
        public virtual void OnPop() { }

        protected virtual void Update() => machine.OnUpdate(Time.deltaTime);
    }
}
