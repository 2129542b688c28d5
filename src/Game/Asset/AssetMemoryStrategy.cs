namespace Game.Asset
{
	public enum AssetMemoryStrategy
	{
		Normal,
		DontDestroy,
	}
}
