using UnityEngine;

namespace Game.Asset
{
	/// <summary>
	/// 资源记录包的数据：logicPaths[i] 的物理路径是 physicalPaths[i]，以逗号分隔，依赖在前，自身在最后。
	/// </summary>
	public class AssetRecordScriptableObject : ScriptableObject
	{
		public string[] logicPaths;

		public string[] physicalPaths;
	}
}
