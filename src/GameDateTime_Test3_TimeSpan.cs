/*
 * Context-menu checks for GameTimeSpan: taking differences of GameDateTime values, adding spans,
 * building a span from ticks and printing one.
 */
using Fenbemex;
using UnityEngine;


public class GameDateTime_Test3_TimeSpan:MonoBehaviour
{
	[ContextMenu("ToTimeSpanTest1")]
	public void ToTimeSpanTest1()
	{
		var end = new GameDateTime(1, 1, 15);
		var start = new GameDateTime(1, 1, 1);
		// Day 15 and day 1 of the same month are fourteen days apart.
		var timeSpan1 = end - start;
		PrintTimeSpan(timeSpan1);
		
		var end2 = new GameDateTime(1, 1, 1, 6, 1, 1);
		start = new GameDateTime(1, 1, 1,  5, 1, 1);
		// Both values fall on the same day at 06:01:01 and 05:01:01, so the span is one hour.
		timeSpan1 = end2 - start;
		PrintTimeSpan(timeSpan1);
	}
	
	[ContextMenu("ToTimeSpanTest2")]
	public void ToTimeSpanTest2()
	{
		var start = new GameDateTime(1, 1, 1);
		var timeSpan1 = new GameDateTime(1, 1, 15) - start;
		timeSpan1 = timeSpan1.Add(new GameTimeSpan(1, 0,0 ,0, 0));
		PrintTimeSpan(timeSpan1);
	}
	
	[ContextMenu("ToTimeSpanTest3")]
	public void ToTimeSpanTest3()
	{
		// Two hours' worth of the game's own ticks is read back through Hours.
		var timeSpan = new GameTimeSpan(GameDateStandard.Instance.TicksPerHour * 2);
		Debug.Log("Hour: " + timeSpan.Hours);
	}
	
	[ContextMenu("ToTimeSpanTest4")]
	public void ToTimeSpanTest4()
	{
		Debug.Log(new GameTimeSpan(0, 30, 30));
	}
	
	private void PrintTimeSpan(GameTimeSpan timeSpan)
	{
		Debug.Log("Game ---  "+
		          "Day: " + timeSpan.Days + 
		          " Hour: " + timeSpan.Hours + 
		          " Minute: " + timeSpan.Minutes +
		          " Second: " + timeSpan.Seconds);
	}
}
