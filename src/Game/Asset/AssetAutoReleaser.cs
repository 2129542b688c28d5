/*
 * Each path added is released once when the object is destroyed, duplicates included, and
 * AssetRecord turns it into the physical paths whose counts drop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Asset
{
	/// <summary>
	/// 对象销毁时释放所记录路径的引用（引用在AssetManager.AddAssetAutoReleaser中增加）。
	/// </summary>
	public class AssetAutoReleaser : MonoBehaviour
	{
		private List<string> _pathList = new List<string>();

		public void Add(string path)
		{
			_pathList.Add(path);
		}

		void OnDestroy()
		{
			for (int i = 0; i < _pathList.Count; i++)
			{
				AssetPool.DecreaseReferenceCount(_pathList[i]);
			}
		}
	}
}
