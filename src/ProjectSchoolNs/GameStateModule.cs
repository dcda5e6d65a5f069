/*
 * Keeps one state machine of IGameState; currentState reads and writes the machine's current state
 * directly.
 */
using FrameworkNs;
using UnityExtensions;

namespace ProjectSchoolNs {
	[ModuleScene(-1)]
	public class GameStateModule : Module<GameStateModule> {
		public StateMachine<IGameState> gameState = new StateMachine<IGameState>();

		public IGameState currentState { get => gameState.currentState; set => gameState.currentState = value; }
	}
}
