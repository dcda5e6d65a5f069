/*
 * Editor context-menu checks that run the same kind of arithmetic on GameDateTime and
 * System.DateTime and log both results one after the other for manual comparison. Each test starts
 * from default-constructed or explicitly built values. PrintGameDate and PrintDate share one line
 * format so the outputs line up.
 */
using System;
using Fenbemex;
using UnityEngine;


public class GameDateTime_Test1:MonoBehaviour
{
	[ContextMenu("AddMonthTest1")]
	public void AddMonthTest1()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(4);
		PrintGameDate(dateTime0);
		var dateTime1 = new DateTime();
		// The default DateTime is 0001-01-01 00:00:00, so 24 months later is year 3, month 1, day
		// 1.
		dateTime1 = dateTime1.AddMonths(24);
		PrintDate(dateTime1);
	}

	[ContextMenu("AddMonthTest2")]
	public void AddMonthTest2()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(3);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		// Eleven months from 0001-01-01 gives 0001-12-01.
		dateTime1 = dateTime1.AddMonths(11);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest3_N1")]
	public void AddMonthTest3_N1()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(-1);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		// System.DateTime cannot go below year 1, so this call throws ArgumentOutOfRangeException
		// and the second log line is never written.
		dateTime1 = dateTime1.AddMonths(-1);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest4_M&D")]
	public void AddMonthTest4_M_A_D()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(8);
		dateTime0 = dateTime0.AddDays(2);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(8);
		// Eight months and then two days from 0001-01-01 gives 0001-09-03.
		dateTime1 = dateTime1.AddDays(2);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest5_M2")]
	public void AddMonthTest5_M2()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(7);
		dateTime0 = dateTime0.AddMonths(1);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(7);
		// Seven months and then one month from 0001-01-01 gives 0001-09-01, the same date that
		// eight single-month steps reach.
		dateTime1 = dateTime1.AddMonths(1);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest6_M8")]
	public void AddMonthTest6_M8()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		dateTime0 = dateTime0.AddMonths(1);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		dateTime1 = dateTime1.AddMonths(1);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest7_DM")]
	public void AddMonthTest7_DM()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddDays(2);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddDays(2);
		// Days come first, then months, so 0001-01-03 becomes 0001-08-03.
		dateTime1 = dateTime1.AddMonths(7);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest8")]
	public void AddMonthTest8()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(4);
		// The second step adds the month number reached by the first, so the total shift depends
		// on how GameDateTime numbers its months.
		dateTime0 = dateTime0.AddMonths(dateTime0.Month);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(12);
		// Twelve months gives 0002-01-01. Its Month is 1, so the result is 0002-02-01.
		dateTime1 = dateTime1.AddMonths(dateTime1.Month);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest9_M_TS")]
	public void AddMonthTest9_M_TS()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(1);
		// Steps back fifteen days by building a new value from raw ticks, using the game's own
		// ticks-per-day.
		dateTime0 = new GameDateTime(dateTime0.Ticks - 15 * GameDateStandard.Instance.TicksPerDay);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(1);
		// 0001-02-01 minus fifteen days is 0001-01-17.
		dateTime1 -= new TimeSpan(15, 0, 0, 0 ,0);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("AddMonthTest10")]
	public void AddMonthTest10()
	{
		var dateTime0 = new GameDateTime(1, 3, 1);
		var dateTime1 = new GameDateTime(1, 1, 1);
		PrintGameDate(dateTime0);
		PrintGameDate(dateTime1);
		
		// Turns the gap between the two dates back into a date by treating its ticks as an
		// absolute value.
		var ticks = (dateTime0 - dateTime1).Ticks;
		PrintGameDate(new GameDateTime(ticks));
		
		Debug.Log("--------------------");
		
		var dateTime2 = new System.DateTime(1, 3, 1);
		var dateTime3 = new System.DateTime(1, 1, 1);
		PrintDate(dateTime2);
		PrintDate(dateTime3);
		
		// Year 1 is not a leap year, so the gap is 31 + 28 = 59 days. DateTime's tick zero is
		// 0001-01-01, so the rebuilt date prints as year 1, month 3, day 1.
		ticks = (dateTime2 - dateTime3).Ticks;
		PrintDate(new System.DateTime(ticks));
	}

	private void PrintGameDate(GameDateTime dateTime)
	{
		Debug.Log("Game ---  "+
		          "Year: " + dateTime.Year + 
		          " Month: " + dateTime.Month + 
		          " Day: " + dateTime.Day +
		          " Hour: " + dateTime.Hour +
		          " Minute: " + dateTime.Minute +
		          " Second: " + dateTime.Second);
	}
	
	private void PrintDate(System.DateTime dateTime)
	{
		Debug.Log("Game ---  "+
		          "Year: " + dateTime.Year + 
		          " Month: " + dateTime.Month + 
		          " Day: " + dateTime.Day +
		          " Hour: " + dateTime.Hour +
		          " Minute: " + dateTime.Minute +
		          " Second: " + dateTime.Second);
	}
}
