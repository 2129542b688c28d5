/*
 * One delay in milliseconds and the action CSTimerManager runs once after it.
 */
using System;

namespace Game.Logic
{
	public class TimerTask
	{
		public int delayMs;

		public Action action;

		public TimerTask(int delayMs, Action action)
		{
			this.delayMs = delayMs;
			this.action = action;
		}
	}
}
