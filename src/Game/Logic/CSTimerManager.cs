using System.Collections;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Runs each timer task once after its delay, on the frame loop.
	/// </summary>
	public class CSTimerManager
	{
		private static CSTimerManager instance = null;

		public static CSTimerManager GetInstance()
		{
			if (instance == null)
			{
				instance = new CSTimerManager();
			}
			return instance;
		}

		public void AddTimerTask(TimerTask task)
		{
			GameContext.GetInstance().LoaderManager.StartCoroutine(Run(task));
		}

		private IEnumerator Run(TimerTask task)
		{
			float end = Time.realtimeSinceStartup + task.delayMs / 1000f;
			while (Time.realtimeSinceStartup < end)
			{
				yield return null;
			}
			task.action();
		}
	}
}
