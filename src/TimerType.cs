/*
 * Declares a timer-done callback and the day, hour and minute timer units.
 */
using UnityEngine;

public delegate void OnTimerDone();
public enum TimerType
{
	Day , Hour , Min
}
