/*
 * Logs the ToString output of System.TimeSpan and DateTime next to GameTimeSpan and GameDateTime
 * built from the same values.
 */
using System;
using Fenbemex;
using UnityEngine;


public class GameDateTime_Test5_ToString:MonoBehaviour
{
	[ContextMenu("ToString Test1")]
	public void Test1()
	{
		var timeSpan = System.TimeSpan.Parse("1.08:00:00");
		Debug.Log("dateTime:  " + timeSpan);
		
		var timeSpan2 = GameTimeSpanParser.Parse("1.08:00:00");
		Debug.Log("dateTime:  " + timeSpan2);
	}
	
	[ContextMenu("ToString Test2")]
	public void Test2()
	{
		var dateTime = new System.DateTime(1, 2, 3, 4, 5, 6);
		// DateTime's default string depends on the current culture.
		Debug.Log("dateTime:  " + dateTime);
		
		var dateTime2 = new GameDateTime(1, 2, 3, 4, 5, 6);
		Debug.Log("dateTime:  " + dateTime2);
	}
}
