/*
 * Builds a map from each logic path to its comma-split physical paths, using the record asset's
 * two parallel arrays. It also keeps a memory strategy for each logic path. AssetPool reads the
 * static Instance when it counts references and sweeps.
 */
using System.Collections.Generic;

namespace Game.Asset
{
	/// <summary>
	/// 逻辑路径到物理路径的索引，由资源记录包建立。
	/// </summary>
	public class AssetRecord
	{
		public static AssetRecord Instance;

		private Dictionary<string, string[]> _physicalPathsDict = new Dictionary<string, string[]>();

		private Dictionary<string, AssetMemoryStrategy> _memoryStrategyDict = new Dictionary<string, AssetMemoryStrategy>();

		public static void Initialize(AssetRecordScriptableObject obj)
		{
			AssetRecord record = new AssetRecord();
			for (int i = 0; i < obj.logicPaths.Length; i++)
			{
				// Split does not trim, so spaces after commas stay in the paths; a later duplicate
				// logic path overwrites the earlier one.
				record._physicalPathsDict[obj.logicPaths[i]] = obj.physicalPaths[i].Split(',');
			}
			// Instance is replaced only after the whole map has been built.
			Instance = record;
		}

		public bool HasAsset(string logicPath)
		{
			return _physicalPathsDict.ContainsKey(logicPath);
		}

		/// <summary>
		/// 依赖在前，自身在最后；未知路径返回null
		/// </summary>
		public string[] GetDependentPhysicalPaths(string logicPath)
		{
			string[] paths;
			_physicalPathsDict.TryGetValue(logicPath, out paths);
			return paths;
		}

		public void ChangeMemoryStrategy(string logicPath, AssetMemoryStrategy strategy)
		{
			_memoryStrategyDict[logicPath] = strategy;
		}

		/// <summary>
		/// 某个DontDestroy的逻辑路径列出了这个物理路径（自身或依赖）
		/// </summary>
		public bool IsDontDestroy(string physicalPath)
		{
			// Walks every DontDestroy logic path and its list, so the cost grows with the number
			// of strategies set.
			foreach (KeyValuePair<string, AssetMemoryStrategy> pair in _memoryStrategyDict)
			{
				if (pair.Value != AssetMemoryStrategy.DontDestroy)
				{
					continue;
				}
				string[] paths = GetDependentPhysicalPaths(pair.Key);
				if (paths != null && System.Array.IndexOf(paths, physicalPath) >= 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
