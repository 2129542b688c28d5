namespace Game.Logic
{
	/// <summary>
	/// Version and names of the game; the launch config (normalConfigForStart) overwrites them.
	/// </summary>
	public class CSVersion
	{
		public static string Version = string.Empty;

		public static string GameName = CompressHelper.GameName;

		public static string GameNameTxt = string.Empty;

		public static string GamePackageName = CompressHelper.GamePackageName;
	}
}
