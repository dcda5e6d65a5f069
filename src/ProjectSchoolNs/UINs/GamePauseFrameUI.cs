/*
 * Shows a pause frame image whenever the simulation speed is zero or below. It subscribes to speed
 * changes in Awake, sets the initial state right away and unsubscribes in OnDestroy.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class GamePauseFrameUI : MonoBehaviour, IEventListener
	{
		public Image image;
		
		void Awake()
		{
			Module<TimeModule>.Instance.OnSimulationSpeedChanged += this.OnSimulationSpeedChanged;
			image.enabled=(Module<TimeModule>.Instance.SimulationSpeed.GetSpeed()<=0);
		}

		private void OnDestroy()
		{
			Module<TimeModule>.Instance.OnSimulationSpeedChanged -= this.OnSimulationSpeedChanged;
		}

		void OnSimulationSpeedChanged(SimulationSpeed simulationspeed)
		{
			image.enabled=(simulationspeed.GetSpeed()<=0);
		}
	}
}
