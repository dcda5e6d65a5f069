/*
 * Context-menu checks for GameDateTime comparison operators and for its day-of-week and month
 * calculations, mostly logged next to the System.DateTime equivalent. The date-arithmetic cases
 * log full dates through the shared print helpers.
 */
using System;
using Fenbemex;
using UnityEngine;


public class GameDateTime_Test2:MonoBehaviour
{
	[ContextMenu("CompareTest1")]
	public void AddMonthTest1()
	{
		var dateTime1 = new GameDateTime();
		var dateTime2 = dateTime1.AddMonths(4);
		// Checks that a date moved forward four months from the default value compares greater
		// than the default value.
		Debug.Log("dateTime2 > dateTime1 ? " + (dateTime2 > dateTime1));
	}
	
	[ContextMenu("CompareTest2")]
	public void CompareTest2()
	{
		// Two values are built from the same year, month and day, and the logs show whether == and
		// != treat them as equal.
		var dateTime1 = new GameDateTime(1, 1, 1);
		var dateTime2 = new GameDateTime(1, 1, 1);
		Debug.Log("dateTime2 == dateTime1 ? " + (dateTime2 == dateTime1));
		Debug.Log("dateTime2 != dateTime1 ? " + (dateTime2 != dateTime1));
	}
	
	[ContextMenu("CompareTest3")]
	public void CompareTest3()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(-1);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		// The default DateTime is the earliest date it can hold, so AddMonths(-1) throws
		// ArgumentOutOfRangeException here.
		dateTime1 = dateTime1.AddMonths(-1);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("CompareTest4")]
	public void CompareTest4()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(8);
		dateTime0 = dateTime0.AddDays(2);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(8);
		// 0001-01-01 plus eight months and two days is 0001-09-03.
		dateTime1 = dateTime1.AddDays(2);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("CompareTest5")]
	public void CompareTest5()
	{
		var dateTime0 = new GameDateTime();
		dateTime0 = dateTime0.AddMonths(7);
		dateTime0 = dateTime0.AddMonths(1);
		PrintGameDate(dateTime0);
		var dateTime1 = new System.DateTime();
		dateTime1 = dateTime1.AddMonths(7);
		// Seven months and then one month from 0001-01-01 gives 0001-09-01.
		dateTime1 = dateTime1.AddMonths(1);
		PrintDate(dateTime1);
	}
	
	[ContextMenu("CompareTest6")]
	public void CompareTest6()
	{
		var dateTime0 = new GameDateTime(1, 1, 1);
		Debug.Log("dateTime [day of week1]: " + dateTime0.DayOfWeek);
		
		dateTime0 = new GameDateTime(1, 1, 7);
		Debug.Log("dateTime [day of week2]: " + dateTime0.DayOfWeek);
		
		dateTime0 = new GameDateTime(1, 1, 5);
		Debug.Log("dateTime [day of week3]: " + dateTime0.DayOfWeek);

		
		// In the proleptic Gregorian calendar 0001-01-01 is a Monday, so this logs Monday and the
		// 0001-01-07 line logs Sunday.
		var dateTime1 = new System.DateTime(1, 1, 1);
		Debug.Log("dateTime2 [day of week1]: " + dateTime1.DayOfWeek);
		
		dateTime1 = new System.DateTime(1, 1, 7);
		Debug.Log("dateTime2 [day of week2]: " + dateTime1.DayOfWeek);
		
		dateTime0 = new GameDateTime(1, 1, 5);
		Debug.Log("dateTime [day of week3]: " + dateTime0.DayOfWeek);
	}
	
	[ContextMenu("CompareTest7")]
	public void CompareTest7()
	{
		// Days 30 and 31 of month 3 and day 30 of month 4 probe the month boundary, and the logged
		// Month shows where each one lands.
		var dateTime0 = new GameDateTime(235, 3, 30);
		Debug.Log("dateTime [Month1]: " + dateTime0.Month);
		
		dateTime0 = new GameDateTime(235, 3, 31);
		Debug.Log("dateTime [Month2]: " + dateTime0.Month);
		
		dateTime0 = new GameDateTime(235, 4, 30);
		Debug.Log("dateTime [Month3]: " + dateTime0.Month);

		
		// March has 31 days and April has 30, so all three System.DateTime calls are valid and log
		// 3, 3 and 4.
		var dateTime1 = new System.DateTime(235, 3, 30);
		Debug.Log("dateTime2 [Month1]: " + dateTime1.Month);
		
		dateTime1 = new System.DateTime(235, 3, 31);
		Debug.Log("dateTime2 [Month2]: " + dateTime1.Month);
		
		dateTime1 = new System.DateTime(235, 4, 30);
		Debug.Log("dateTime2 [Month3]: " + dateTime1.Month);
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
