using UnityEngine;

namespace Game.Asset
{
	public class AssetRecordScriptableObject : ScriptableObject
	{
	}
}
