/*
 * The memory strategies AssetRecord can set per logic path; only DontDestroy exists.
 */
namespace Game.Asset
{
	public enum AssetMemoryStrategy
	{
		DontDestroy,
	}
}
