/*
 * Tracks at most one global state at a time and lets other code either interrupt it or wait for it
 * to end. Callbacks queued by ApplyFor and WaitForEnd run in ExitState, after the state has been
 * cleared.
 */
using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs {
	public class GlobalStateModule : FrameworkNs.Module<GlobalStateModule> {
		public I_GlobalState currentState { get; private set; }

		private event Action Interruption;

		private event Action OnEnd;

		public void EnterState(I_GlobalState state) {
			if (currentState != null) {
				Debug.LogError(currentState);
				return;
			}

			currentState = state;
		}

		public void ExitState(I_GlobalState state) {
			if (currentState != state) {
				Debug.LogError(currentState);
				return;
			}

			currentState = null;
			Interruption?.Invoke();
			Interruption = null;
			OnEnd?.Invoke();
			OnEnd = null;
		}

		public void ApplyFor(Action action, string reason) {
			if (currentState != null) {
				// Assignment replaces any action queued by an earlier call; the action runs in
				// ExitState before the OnEnd callbacks.
				Interruption = action;
				currentState.Interrupt(reason);
			} else {
				action?.Invoke();
			}
		}

		public void WaitForEnd(Action action) {
			if (currentState != null) {
				OnEnd += action;
			} else {
				action?.Invoke();
			}
		}
	}

	public interface I_GlobalState {
		void Interrupt(string reason);

		[Tooltip("演讲可以在弹窗里选择进或不进, 如果不进, 则不会打断当前状态. 第三人称模式无法弹窗, 因此只能直接打断")]
		public bool canPopDialogue => true;
	}
}
