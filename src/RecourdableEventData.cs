/*
 * Records timestamped events in a capped list. Each SetData wraps the value with its time and a
 * random colour, drops the oldest entry once the list is over the cap, and raises maxTime.
 */
using System.Collections.Generic;

	public class RecourdableEventElement
	{
		public float Time;
		public object data;
		public UnityEngine.Color color;
		public RecourdableEventElement(float time, object data)
		{
			Time = time;
			this.data = data;
			// Each element gets a random colour with saturation 0.3–1 and value 0.5–0.8.
			this.color = UnityEngine.Random.ColorHSV(0, 1, 0.3f, 1, 0.5f, 0.8f);

		}
	}
	public class RecourdableEventData<T> : Recourdable, RecourdableEventDataInterface
	{
		public int maxRecordCount;
		public List<RecourdableEventElement> DataList => dataList;

		public  Recourdable recourdable => this;
		/// <summary>
		/// lastData is null when nothing has been recorded.
		/// </summary>
		public RecourdableEventElement lastData =>dataList.Count <= 0 ? null : dataList[^1];

        public List<RecourdableEventElement> dataList = new List<RecourdableEventElement>();

		public RecourdableEventData() : base()
		{
			maxRecordCount = 10000;
			dataList = new List<RecourdableEventElement>();
		}
		public RecourdableEventData(int maxRecordCount = 10000) : base()
		{
			this.maxRecordCount = maxRecordCount;
			dataList = new List<RecourdableEventElement>();
		}

		/// <summary>
		/// 设置数据。当记录数量大于maxRecordCount时，自动删除最前面的元素。
		/// </summary>
		public void SetData(float time, T data)
		{
			// The check uses > and runs before the add, so the list settles at maxRecordCount + 1
			// entries. With a cap of 2, it grows to 3 and then stays at 3.
			if (dataList.Count > maxRecordCount)
                dataList.Remove(dataList[0]);
            dataList.Add( new RecourdableEventElement(time, data));
			maxTime=UnityEngine.Mathf.Max(maxTime,time);
		}

	}
