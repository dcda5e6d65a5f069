/*
 * Opens and closes the mission info window with tweens. The toggle's listener drives it, and the
 * window also opens when missions are active at startup or when a
 * MissionUIBlockEvent.OnAddCondition event arrives. That event is unregistered in OnDestroy.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UINs;
using MissionSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
	public class InfoUIPanel : UIPanelBase, IEventListener
	{
		[SerializeField]
		private Toggle infowindowtoggle;

		[SerializeField]
		private TweenPlayer MissionWindowTween;

		[SerializeField]
		private TweenPlayer iconOnTween;

		[SerializeField]
		private TweenPlayer iconOffTween;
		
		[SerializeField]
		private CanvasGroup missionCanvsGroup;
		
		void Awake()
		{
			EventHelper.Register<MissionUIBlockEvent>(this, MissionUIBlockEvent.OnAddCondition, this.OnAddCondition);
			
			infowindowtoggle.onValueChanged.AddListener(ison =>
			{
				if (!ison)
				{
					this.CloseMission();
				}
				else
				{
					this.OpenMission();
				}
			});
			if (Module<MissionModule>.Instance.GetActiveMissionCount() > 0)
			{
				this.OpenMission();
			}
			
		}

		protected override void OnDestroy()
		{
			EventHelper.Unregister<MissionUIBlockEvent>(this, MissionUIBlockEvent.OnAddCondition, this.OnAddCondition);
			base.OnDestroy();
		}

		void OnAddCondition()
		{
			this.OpenMission();
		}

		public void OpenMission()
		{ 
			// SetIsOnWithoutNotify keeps the toggle in sync without re-running its listener, which
			// would call OpenMission again.
			infowindowtoggle.SetIsOnWithoutNotify(true);
			MissionWindowTween.SetForwardDirectionAndEnabled();
			iconOnTween.SetForwardDirectionAndEnabled();
			// Raycasts are blocked only while the window is open, so the hidden window does not
			// catch clicks.
			missionCanvsGroup.blocksRaycasts = true;
			// Opening the window also clears the current map selection.
			Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
		}
		public void CloseMission()
		{ 
			infowindowtoggle.SetIsOnWithoutNotify(false);
			MissionWindowTween.SetBackDirectionAndEnabled();
			iconOffTween.SetBackDirectionAndEnabled();
			missionCanvsGroup.blocksRaycasts = false;
		}
	}
}
