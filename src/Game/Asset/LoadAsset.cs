namespace Game.Asset
{
	/// <summary>
	/// One bundle waiting in the loader's queue.
	/// </summary>
	public class LoadAsset
	{
		public string physicalPath;

		public int holdTime;

		public int loadMode;

		public byte[] bytesFromAB;

		public LoadAsset(string physicalPath, int holdTime, int loadMode)
		{
			this.physicalPath = physicalPath;
			this.holdTime = holdTime;
			this.loadMode = loadMode;
		}
	}
}
