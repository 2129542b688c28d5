using System;

namespace Game.Logic
{
	public class AssetUpdater
	{
		public AssetUpdater(Action done) { }
		public void DoCheck() { throw new NotImplementedException(); }
	}
}
