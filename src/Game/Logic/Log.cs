/*
 * Sends messages to Unity's console as errors, through Debug.LogError.
 */
using UnityEngine;

namespace Game.Logic
{
	public class Log
	{
		public static void Error(string msg)
		{
			Debug.LogError(msg);
		}
	}
}
