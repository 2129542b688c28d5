using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Asset
{
	public class AssetPool
	{
		public static void ParseBundleByObjs(string physicalPath, int holdTime, UnityEngine.Object[] objs) { throw new NotImplementedException(); }
		public static void ParseShaderBundleByObjs(string physicalPath, int holdTime, UnityEngine.Object[] objs, AssetBundle bundle) { throw new NotImplementedException(); }
		public static void AddEmptyAsset(string physicalPath) { throw new NotImplementedException(); }
		public static bool HasAsset(string physicalPath) { throw new NotImplementedException(); }
		public static UnityEngine.Object GetMainObject(AssetBundle bundle) { throw new NotImplementedException(); }
		public static UnityEngine.Object GetObject(string key) { throw new NotImplementedException(); }
		public static Shader GetShader(string fileName, string shaderName) { throw new NotImplementedException(); }
		public static List<UnityEngine.Object> GetObjectListByPhysicalPath(string physicalPath) { throw new NotImplementedException(); }
		public static void IncreaseReferenceCount(string logicPath) { throw new NotImplementedException(); }
		public static void DecreaseReferenceCount(string logicPath) { throw new NotImplementedException(); }
		public static void DecreaseReferenceCountByPhysicalPath(string physicalPath) { throw new NotImplementedException(); }
		public static void DeleteZeroReferencedAsset(bool force) { throw new NotImplementedException(); }
		public static Dictionary<string, List<string>> GetAssetDict() { throw new NotImplementedException(); }
		public static HashSet<string> GetZeroReferenceAssetSet() { throw new NotImplementedException(); }
		public static Dictionary<string, int> GetAssetReferenceCountDict() { throw new NotImplementedException(); }
	}
}
