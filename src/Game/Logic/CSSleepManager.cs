namespace Game.Logic
{
	/// <summary>
	/// Only the switch that GameContext sets on the mobile platforms.
	/// </summary>
	public class CSSleepManager
	{
		private static CSSleepManager instance = null;

		public bool canCheck = false;

		public static CSSleepManager GetInstance()
		{
			if (instance == null)
			{
				instance = new CSSleepManager();
			}
			return instance;
		}
	}
}
