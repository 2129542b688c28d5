/*
 * Keeps the loaded objects for each physical path, with a reference count, the hold time given at
 * load and, for paths at zero, the moment they reached zero. Loaders add bundles through
 * ParseBundleByObjs or AddEmptyAsset. AssetRecord turns a logic path into its physical paths, so a
 * count moves for a bundle and all its dependencies at once. DeleteZeroReferencedAsset later drops
 * entries that have stayed at zero long enough. A count can exist before its bundle is in the
 * pool, so references taken while loading are kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Asset
{
	/// <summary>
	/// 已加载资源的池：物理路径 → 包内的所有Object，以及按物理路径的引用计数。
	/// 加载失败的物理路径是空资源（在池中，没有Object）。
	/// </summary>
	public class AssetPool
	{
		/// <summary>
		/// HasAsset and the waiting loads only test whether a key is present; an empty list marks a
		/// failed load.
		/// </summary>
		private static Dictionary<string, List<UnityEngine.Object>> _assetDict = new Dictionary<string, List<UnityEngine.Object>>();

		/// <summary>
		/// Seconds an entry must stay at zero before it can be deleted, reset at each parse.
		/// </summary>
		private static Dictionary<string, int> _holdTimeDict = new Dictionary<string, int>();

		private static Dictionary<string, int> _referenceCountDict = new Dictionary<string, int>();

		// 池中引用为0的资源 → 引用变为0的时间
		private static Dictionary<string, float> _zeroReferenceTimeDict = new Dictionary<string, float>();

		// shader包不卸载，留着取shader
		private static string _shaderPhysicalPath;
		private static AssetBundle _shaderBundle;

		public static void ParseBundleByObjs(string physicalPath, int holdTime, UnityEngine.Object[] objs)
		{
			_assetDict[physicalPath] = new List<UnityEngine.Object>(objs);
			_holdTimeDict[physicalPath] = holdTime;
			// Keeps any count taken before the bundle arrived; a bundle that nobody holds starts
			// its zero timer now, so it can be deleted even if it is never used.
			int count;
			_referenceCountDict.TryGetValue(physicalPath, out count);
			_referenceCountDict[physicalPath] = count;
			if (count == 0)
			{
				_zeroReferenceTimeDict[physicalPath] = Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// Also keeps the bundle itself open, so GetShader can use it until its path is deleted.
		/// </summary>
		public static void ParseShaderBundleByObjs(string physicalPath, int holdTime, UnityEngine.Object[] objs, AssetBundle bundle)
		{
			_shaderPhysicalPath = physicalPath;
			_shaderBundle = bundle;
			ParseBundleByObjs(physicalPath, holdTime, objs);
		}

		public static void AddEmptyAsset(string physicalPath)
		{
			ParseBundleByObjs(physicalPath, 0, new UnityEngine.Object[0]);
		}

		public static bool HasAsset(string physicalPath)
		{
			return _assetDict.ContainsKey(physicalPath);
		}

		/// <summary>
		/// 包的主对象是它的第一个Object
		/// </summary>
		public static UnityEngine.Object GetMainObject(AssetBundle bundle)
		{
			if (bundle == null)
			{
				return null;
			}
			UnityEngine.Object[] objs = bundle.LoadAllAssets();
			return objs.Length > 0 ? objs[0] : null;
		}

		/// <summary>
		/// 按名字找池中的Object（UI按sprite/material/font名字取），Sprite优先
		/// </summary>
		public static UnityEngine.Object GetObject(string key)
		{
			// Looks through every pooled object: a Sprite with the name is returned at once,
			// otherwise the first other match in dictionary order, otherwise null.
			UnityEngine.Object result = null;
			foreach (List<UnityEngine.Object> objList in _assetDict.Values)
			{
				for (int i = 0; i < objList.Count; i++)
				{
					UnityEngine.Object obj = objList[i];
					if (obj.name == key)
					{
						if (obj is Sprite)
						{
							return obj;
						}
						if (result == null)
						{
							result = obj;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 从shader包中取：先按文件名，再按shader名
		/// </summary>
		public static Shader GetShader(string fileName, string shaderName)
		{
			if (_shaderBundle == null)
			{
				return null;
			}
			Shader shader = _shaderBundle.LoadAsset(fileName) as Shader;
			if (shader == null)
			{
				shader = _shaderBundle.LoadAsset(shaderName) as Shader;
			}
			return shader;
		}

		/// <summary>
		/// 不在池中时返回空列表
		/// </summary>
		public static List<UnityEngine.Object> GetObjectListByPhysicalPath(string physicalPath)
		{
			List<UnityEngine.Object> objList;
			// Returns the pool's own list, not a copy.
			if (_assetDict.TryGetValue(physicalPath, out objList))
			{
				return objList;
			}
			return new List<UnityEngine.Object>();
		}

		/// <summary>
		/// 逻辑路径的每个物理路径（依赖和自身）引用加一
		/// </summary>
		public static void IncreaseReferenceCount(string logicPath)
		{
			string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(logicPath);
			// A logic path that is not in the record changes nothing.
			if (paths == null)
			{
				return;
			}
			for (int i = 0; i < paths.Length; i++)
			{
				IncreaseReferenceCountByPhysicalPath(paths[i]);
			}
		}

		public static void DecreaseReferenceCount(string logicPath)
		{
			string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(logicPath);
			if (paths == null)
			{
				return;
			}
			for (int i = 0; i < paths.Length; i++)
			{
				DecreaseReferenceCountByPhysicalPath(paths[i]);
			}
		}

		private static void IncreaseReferenceCountByPhysicalPath(string physicalPath)
		{
			int count;
			_referenceCountDict.TryGetValue(physicalPath, out count);
			_referenceCountDict[physicalPath] = count + 1;
			// A path that is held no longer counts as idle.
			_zeroReferenceTimeDict.Remove(physicalPath);
		}

		/// <summary>
		/// 计数不会低于0；变为0时开始计时
		/// </summary>
		public static void DecreaseReferenceCountByPhysicalPath(string physicalPath)
		{
			int count;
			if (!_referenceCountDict.TryGetValue(physicalPath, out count) || count == 0)
			{
				return;
			}
			_referenceCountDict[physicalPath] = count - 1;
			// Only a drop from one to zero starts the timer, and only for a path already in the
			// pool. A count taken for a path that is still loading just falls back without a
			// timer, and ParseBundleByObjs starts the timer when the bundle arrives.
			if (count == 1 && _assetDict.ContainsKey(physicalPath))
			{
				_zeroReferenceTimeDict[physicalPath] = Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// 删除引用为0的资源：引用为0已超过holdTime且不少于DELETE_ASSET_INTERVAL秒；force时全部删除。
		/// DontDestroy的逻辑路径所列的物理路径不删除。
		/// </summary>
		public static void DeleteZeroReferencedAsset(bool force)
		{
			float now = Time.realtimeSinceStartup;
			List<string> toDelete = new List<string>();
			foreach (KeyValuePair<string, float> pair in _zeroReferenceTimeDict)
			{
				string physicalPath = pair.Key;
				// This is checked before force, so even a forced sweep keeps DontDestroy paths.
				if (AssetRecord.Instance != null && AssetRecord.Instance.IsDontDestroy(physicalPath))
				{
					continue;
				}
				float elapsed = now - pair.Value;
				// With holdTime 5 and a path idle for 8 seconds, the path is deleted only if 8 is
				// also at least DELETE_ASSET_INTERVAL.
				if (force || (elapsed >= _holdTimeDict[physicalPath] && elapsed >= AssetLoader.DELETE_ASSET_INTERVAL))
				{
					toDelete.Add(physicalPath);
				}
			}
			// Removal waits until the loop over _zeroReferenceTimeDict has finished, because
			// changing a dictionary while enumerating it throws.
			for (int i = 0; i < toDelete.Count; i++)
			{
				string physicalPath = toDelete[i];
				_assetDict.Remove(physicalPath);
				_holdTimeDict.Remove(physicalPath);
				_referenceCountDict.Remove(physicalPath);
				_zeroReferenceTimeDict.Remove(physicalPath);
				// Unload(false) frees the shader bundle but leaves the objects already taken from
				// it.
				if (physicalPath == _shaderPhysicalPath && _shaderBundle != null)
				{
					_shaderBundle.Unload(false);
					_shaderBundle = null;
				}
			}
		}

		#region Debug相关
		/// <summary>
		/// The debug getters build new collections, so changing them leaves the pool untouched.
		/// </summary>
		public static Dictionary<string, List<string>> GetAssetDict()
		{
			Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
			foreach (KeyValuePair<string, List<UnityEngine.Object>> pair in _assetDict)
			{
				List<string> names = new List<string>();
				for (int i = 0; i < pair.Value.Count; i++)
				{
					names.Add(pair.Value[i].name);
				}
				dict[pair.Key] = names;
			}
			return dict;
		}

		public static HashSet<string> GetZeroReferenceAssetSet()
		{
			return new HashSet<string>(_zeroReferenceTimeDict.Keys);
		}

		public static Dictionary<string, int> GetAssetReferenceCountDict()
		{
			return new Dictionary<string, int>(_referenceCountDict);
		}
		#endregion
	}
}
