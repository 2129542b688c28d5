namespace Game.Asset
{
	/// <summary>
	/// The loadMode bits. Callers default loadMode to 1: the file opens asynchronously and its
	/// assets are taken out at once.
	/// </summary>
	public class AssetLoadMode
	{
		public const int F_ASYNC = 1;

		public const int A_ASYNC = 2;

		/// <summary>Open the bundle file asynchronously.</summary>
		public static bool IsFAsync(int loadMode)
		{
			return (loadMode & F_ASYNC) != 0;
		}

		/// <summary>Take the bundle's assets out asynchronously.</summary>
		public static bool IsAAsync(int loadMode)
		{
			return (loadMode & A_ASYNC) != 0;
		}
	}
}
