/*
 * Read-only record of one entry in the version list: the asset path, patch version, size and md5.
 * All values are kept as strings. It is marked for SLua binding.
 */
using SLua;

namespace Game.Logic
{
	[CustomLuaClass]
	public class VersionAsset
	{
		private string path;

		private string size;

		private string patchVersion;

		private string md5;

		public string Path
		{
			get
			{
				return this.path;
			}
		}

		public string Size
		{
			get
			{
				return this.size;
			}
		}

		public string PatchVersion
		{
			get
			{
				return this.patchVersion;
			}
		}

		public string Md5
		{
			get
			{
				return this.md5;
			}
		}

		/// <summary>
		/// The argument order is path, patchVersion, size, md5, which differs from the field order,
		/// so callers must pass size third.
		/// </summary>
		public VersionAsset(string path, string patchVersion, string size, string md5)
		{
			this.path = path;
			this.patchVersion = patchVersion;
			this.size = size;
			this.md5 = md5;
		}
	}
}
