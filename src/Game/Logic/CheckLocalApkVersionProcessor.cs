using System;

namespace Game.Logic
{
	public class CheckLocalApkVersionProcessor : IProcessor
	{
		public CheckLocalApkVersionProcessor(GameContext ctx) { }
		public void Deal() { throw new NotImplementedException(); }
		public void AddEndEvent(Action action) { throw new NotImplementedException(); }
	}
}
