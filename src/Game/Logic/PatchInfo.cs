/*
 * Holds a single version string for one patch.
 */
namespace Game.Logic
{
	public class PatchInfo
	{
		public string version;

		public PatchInfo(string version)
		{
			this.version = version;
		}
	}
}
