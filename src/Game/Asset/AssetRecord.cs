using System;

namespace Game.Asset
{
	public class AssetRecord
	{
		public static AssetRecord Instance;
		public static void Initialize(AssetRecordScriptableObject obj) { throw new NotImplementedException(); }
		public bool HasAsset(string logicPath) { throw new NotImplementedException(); }
		public string[] GetDependentPhysicalPaths(string logicPath) { throw new NotImplementedException(); }
		public void ChangeMemoryStrategy(string logicPath, AssetMemoryStrategy strategy) { throw new NotImplementedException(); }
	}
}
