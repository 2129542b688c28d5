using System;

namespace Game.Logic
{
	public class HotswapProcessor
	{
		public HotswapProcessor(Action done) { }
		public void Deal() { throw new NotImplementedException(); }
	}
}
