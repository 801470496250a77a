/*
 * Reports the time from start given by Achievements, divided by 60, as a double.
 */
using System;
using UnityEngine;

public class TimeCounter : Singleton<TimeCounter>
{
	private DateTime m_startDate;
	private const string FMT = "O";

	public double timeFromStart
	{
		get
		{
			return Achievements.Instance.TimeFromStart() / 60.0;
		}
	}
}
