using System;

namespace Game.Logic
{
	public class CSLuaAssetLoader
	{
		public CSLuaAssetLoader(GameContext ctx, Action done) { }
		public void Load() { throw new NotImplementedException(); }
	}
}
