/*
 * Context-menu checks that compare GameTimeSpanParser with System.TimeSpan.Parse on the same text,
 * and that run GameDateTime.ParseYearMonthDay with and without a year.
 */
using System;
using Fenbemex;
using UnityEngine;


public class GameDateTime_Test4_Parser:MonoBehaviour
{
	[ContextMenu("Parse Test1")]
	public void Test1()
	{
		// In the d.hh:mm:ss format this is one day and eight hours, so the first log shows days 1,
		// hour 8, minute 0 and second 0.
		var timeSpan = System.TimeSpan.Parse("1.08:00:00");
		Debug.Log("dateTime:  " + "days " + timeSpan.Days + 
		          " hour: " + timeSpan.Hours + 
		          " minute: " + timeSpan.Minutes + 
		          " second: " + timeSpan.Seconds);
		
		var timeSpan2 = GameTimeSpanParser.Parse("1.08:00:00");
		Debug.Log("dateTime:  " + "days " + timeSpan2.Days + 
		          " hour: " + timeSpan2.Hours + 
		          " minute: " + timeSpan2.Minutes + 
		          " second: " + timeSpan2.Seconds);
	}
	
	[ContextMenu("Parse Test2")]
	public void Test2()
	{
		var timeSpan = GameDateTime.ParseYearMonthDay("3/20");
		Debug.Log("dateTime:  " +
		          "month " + timeSpan.Month + 
		          " day: " + timeSpan.Day);
		
		// Only this text carries a year, so only this result's Year is logged.
		var timeSpan2 = GameDateTime.ParseYearMonthDay("3/20/2008");
		Debug.Log("dateTime:  " +
		          "year " + timeSpan2.Year + 
		          " month: " + timeSpan2.Month + 
		          " day: " + timeSpan2.Day);
	}
}
