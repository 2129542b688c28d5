using System;

namespace Game.Logic
{
	public class CheckRemotApkProcessor : IProcessor
	{
		public CheckRemotApkProcessor(GameContext ctx) { }
		public void Deal() { throw new NotImplementedException(); }
		public void AddEndEvent(Action action) { throw new NotImplementedException(); }
	}
}
