/*
 * Starts loading the preload config on the shared game context and relays its completion to
 * callers. Deal stores a fresh CSPreLoadConfig on the context and starts its load. Any actions
 * added through AddEndEvent run once its InitCompleted event fires.
 */
using Game.Asset;
using System;
using UnityEngine;

namespace Game.Logic
{
	public class PreLoadConfigProcessor : IProcessor
	{
		private GameContext ctx;

		private Action action;

		public PreLoadConfigProcessor(GameContext ctx)
		{
			this.ctx = ctx;
		}

		public void Deal()
		{
			this.ctx.PreLoadConfig = new CSPreLoadConfig();
            // Subscribing before DoLoadConfig means a completion raised during that call is still
            // relayed.
            this.ctx.PreLoadConfig.InitCompleted += this.Fire;
            this.ctx.PreLoadConfig.DoLoadConfig();
		}

		public void AddEndEvent(Action action)
		{
			this.action += action;
		}

		private void Fire()
		{
			if (this.action != null)
			{
				this.action();
			}
		}
	}
}
