/*
 * Records a timeline of states as intervals. SetData closes the open state at the given time and
 * starts a new one there, KeepData only extends the open state's end, and EvaluateData returns the
 * interval that covers a time. The list is capped like the event recorder, and maxTime tracks the
 * latest time seen.
 */
using UnityEngine;
using System.Collections.Generic;

	public class RecourdableStateElement
	{
		public float startTime;
		public float endTime;
		public object data;
		public Color color;
		/// <summary>
		/// A new state starts with zero length until KeepData or the next SetData moves its end.
		/// </summary>
		public RecourdableStateElement(float time, object data)
		{
			startTime = time;
			endTime = time;
			this.data = data;
			this.color = Random.ColorHSV(0, 1, 0.3f, 1, 0.5f, 0.8f);
		}
	}
	public class RecourdableStateData<T> : Recourdable, RecourdableStateDataInterface
	{
		public int maxRecordCount;

		public RecourdableStateElement lastData => dataList.Count <= 0 ? null : dataList[^1];

		public List<RecourdableStateElement> DataList => dataList;

		public List<RecourdableStateElement> dataList = new List<RecourdableStateElement>();

		public Recourdable recourdable => this;

		public RecourdableStateData() : base()
		{
			maxRecordCount = 10000;
			dataList = new List<RecourdableStateElement>();
		}
		public RecourdableStateData(int maxRecordCount = 10000) : base()
		{
			this.maxRecordCount = maxRecordCount;
			dataList = new List<RecourdableStateElement>();
		}
		public void KeepData(float time)
		{
			// With an empty list only maxTime moves.
			if (lastData != null)
			{
				lastData.endTime = time;
			}
			maxTime = Mathf.Max(maxTime, time);
		}

		/// <summary>
		/// Closes the current state at time and starts a new one there; past maxRecordCount the oldest is dropped.
		/// </summary>
		public void SetData(float time, T data)
		{
			KeepData(time);
			// The check runs before the add, so the list settles at maxRecordCount + 1 entries.
			if (dataList.Count > maxRecordCount)
				dataList.RemoveAt(0);
			dataList.Add(new RecourdableStateElement(time, data));
			maxTime = Mathf.Max(maxTime, time);
		}

		public RecourdableStateElement EvaluateData(float time)
		{
			foreach (var item in dataList)
			{
				// Intervals exclude their start and include their end. States set at 2 and 5 give
				// [2, 5]; time 5 returns that state, while time 2 does not, and a zero-length
				// state never matches. The first match in list order wins.
				if (item.startTime < time && item.endTime >= time)
					return item;
			}
			return null;
		}
	}
