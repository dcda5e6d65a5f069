/*
 * A widget that plays a configured FMOD event once, at the center of the organization's room, each
 * time the game clock reaches TimePoint. It registers the callback with the time module on init
 * and removes it on release. The removal uses the TimePoint value held at release.
 */
namespace ProjectSchoolNs.OrganizationalNs
{
	using System;
	using FMODUnity;
	using FrameworkNs;
	using ProjectSchoolNs.AudioNs;
	using ProjectSchoolNs.TimeNs;
	using ProjectSchoolNs.WorldNs;
	using UnityEngine;

	[Serializable]
	public class TimeAudioWidget : OrganizationWidget
	{
		public GameDayTimePoint TimePoint;
		[EventRef]
		public string Audio;

		protected override void OnInit()
		{
			base.OnInit();
			Module<TimeModule>.Instance.AddGameDayTimePointEvent(TimePoint, OnTrigger);
		}

		protected override void OnRelease()
		{
			Module<TimeModule>.Instance.RemoveGameDayTimePointEvent(TimePoint, OnTrigger);
			base.OnRelease();
		}

		private void OnTrigger(GameDayTimePoint gamedaytimepoint)
		{
			// Skips playing when the organization, its map facility or its room is missing.
			if (organization == null || organization.MapFacility == null || organization.MapFacility.Room == null)
			{
				return;
			}

			// The room's grid center is converted to a world position, and the sound plays there.
			Singleton<AudioManager>.Instance.PlayOneShot(Audio, TiledMapTransfrom.GridPosToworldPos(organization.MapFacility.Room.GetCenter()));
		}
	}
}
