using System;

namespace Game.Logic
{
	/// <summary>
	/// Fetches RemotePath/hotswap.lua into ctx.hotswapLuaTxt; LuaSvrManager.SetupFiles runs it after
	/// the scripts. A failure is only logged.
	/// </summary>
	public class HotswapProcessor
	{
		private GameContext ctx;
		private Action done;

		public HotswapProcessor(Action done)
		{
			this.done = done;
			this.ctx = GameContext.GetInstance();
		}

		public void Deal()
		{
			if (!ctx.NeedHotswap)
			{
				done();
				return;
			}
			ctx.GetRemoteTxtWithAlertTxt(ctx.RemotePath + "/hotswap.lua", OnLoaded, 3, string.Empty);
		}

		private void OnLoaded(string text)
		{
			if (text.StartsWith("error:"))
			{
				Log.Error("热更脚本加载失败:" + text);
			}
			else
			{
				ctx.hotswapLuaTxt = text;
			}
			// Next frame, out of the request callback's try, so a throw later in the chain can't
			// run it twice.
			ctx.InvokeNextFrame(done);
		}
	}
}
