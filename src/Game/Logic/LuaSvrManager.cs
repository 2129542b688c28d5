using System;
using System.Collections.Generic;
using SLua;

namespace Game.Logic
{
	/// <summary>
	/// Holds the Lua VM. The scripts that CSLuaAssetLoader hands in are served to require by
	/// module name; SetupFiles runs the entry module main, then the hot-swap script.
	/// </summary>
	public class LuaSvrManager
	{
		private static LuaSvrManager instance = null;

		public static LuaSvrManager GetInstance()
		{
			if (instance == null)
			{
				instance = new LuaSvrManager();
			}
			return instance;
		}

		private LuaState luaState;

		public LuaState LuaState
		{
			get { return luaState; }
		}

		private Dictionary<string, string> scripts = new Dictionary<string, string>();

		public void Initialize(Action tick, Action complete)
		{
			luaState = new LuaState();
			luaState.loaderDelegate = GetScript;
			if (complete != null)
			{
				complete();
			}
		}

		public void AddScript(string moduleName, string text)
		{
			scripts[moduleName] = text;
		}

		private string GetScript(string moduleName)
		{
			string text;
			return scripts.TryGetValue(moduleName, out text) ? text : null;
		}

		public void SetupFiles()
		{
			luaState.doString("require \"main\"");
			string hotswap = GameContext.GetInstance().hotswapLuaTxt;
			if (!string.IsNullOrEmpty(hotswap))
			{
				luaState.doString(hotswap);
			}
		}
	}
}
