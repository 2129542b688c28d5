/*
 * Holds load requests as lists of physical path arrays, with dependencies first and the requested
 * bundle last. The poll takes out the requests whose every path is in AssetPool and passes the
 * main object of each array's last path to the single-object or list callback. A failed load still
 * counts as loaded, because AssetPool holds it as an empty entry, and its object comes back null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Asset
{
	/// <summary>
	/// 等待中的加载请求：所有物理路径都进池后回调。每帧由AssetLoader轮询。
	/// </summary>
	public class LoadingEntryManager
	{
		private class LoadingEntry
		{
			public List<string[]> physicalPathsList;
			public Action<UnityEngine.Object> callback;
			public Action<List<UnityEngine.Object>> listCallback;
		}

		private static List<LoadingEntry> _entryList = new List<LoadingEntry>();

		public static void LoadEntry(string[] physicalPaths, Action<UnityEngine.Object> callback)
		{
			LoadingEntry entry = new LoadingEntry();
			entry.physicalPathsList = new List<string[]> { physicalPaths };
			entry.callback = callback;
			_entryList.Add(entry);
		}

		public static void LoadEntry(List<string[]> physicalPathsList, Action<List<UnityEngine.Object>> callback)
		{
			LoadingEntry entry = new LoadingEntry();
			entry.physicalPathsList = physicalPathsList;
			entry.listCallback = callback;
			_entryList.Add(entry);
		}

		public static void PollLoadingEntry()
		{
			// 先移出完成的请求再回调，回调中可以发起新的加载
			List<LoadingEntry> doneList = new List<LoadingEntry>();
			// Going backward keeps the indices valid during removal, and Insert(0) puts finished
			// requests back in the order they were made.
			for (int i = _entryList.Count - 1; i >= 0; i--)
			{
				if (IsLoaded(_entryList[i]))
				{
					doneList.Insert(0, _entryList[i]);
					_entryList.RemoveAt(i);
				}
			}
			for (int i = 0; i < doneList.Count; i++)
			{
				LoadingEntry entry = doneList[i];
				List<UnityEngine.Object> objList = new List<UnityEngine.Object>();
				for (int j = 0; j < entry.physicalPathsList.Count; j++)
				{
					string[] paths = entry.physicalPathsList[j];
					objList.Add(GetMainObject(paths[paths.Length - 1]));
				}
				// 一个回调出错不能停掉轮询协程
				try
				{
					if (entry.callback != null)
					{
						// The single-path form built a one-array list, so its object is at index
						// zero.
						entry.callback(objList[0]);
					}
					else
					{
						entry.listCallback(objList);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		private static bool IsLoaded(LoadingEntry entry)
		{
			for (int i = 0; i < entry.physicalPathsList.Count; i++)
			{
				string[] paths = entry.physicalPathsList[i];
				for (int j = 0; j < paths.Length; j++)
				{
					if (!AssetPool.HasAsset(paths[j]))
					{
						return false;
					}
				}
			}
			return true;
		}

		// 主对象是第一个Object，加载失败的空资源为null
		private static UnityEngine.Object GetMainObject(string physicalPath)
		{
			List<UnityEngine.Object> objList = AssetPool.GetObjectListByPhysicalPath(physicalPath);
			return objList.Count > 0 ? objList[0] : null;
		}
	}
}
