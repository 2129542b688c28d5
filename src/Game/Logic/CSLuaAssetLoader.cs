using System;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Loads the Lua bundle (one TextAsset per module, named by module) from LocalResPath, the APK
	/// or the packed archives, and hands each script to LuaSvrManager.
	/// </summary>
	public class CSLuaAssetLoader
	{
		private const string LUA_BUNDLE = "lua.folder";

		private GameContext ctx;
		private Action done;

		public CSLuaAssetLoader(GameContext ctx, Action done)
		{
			this.ctx = ctx;
			this.done = done;
		}

		public void Load()
		{
			LoadTask task = LoadTask.CreateTaskCalRoot(LUA_BUNDLE, OnLoaded, OnFailed);
			task.GetLoadTaskWithBytesFromABCallback = OnBytesFromAB;
			ctx.LoaderManager.LoadFile(task);
		}

		private void OnLoaded(LoadTask task)
		{
			AssetBundle bundle = task.www.assetBundle;
			task.www.Dispose();
			AddScripts(bundle);
		}

		private void OnFailed(LoadTask task)
		{
			Log.Error("Lua文件加载失败:" + task.path + " " + task.www.error);
			task.www.Dispose();
		}

		private void OnBytesFromAB(LoadTask task)
		{
			if (task.bytesFromAB == null)
			{
				Log.Error("Lua文件加载失败:" + task.path);
				return;
			}
			AddScripts(AssetBundle.LoadFromMemory(task.bytesFromAB));
		}

		private void AddScripts(AssetBundle bundle)
		{
			foreach (UnityEngine.Object obj in bundle.LoadAllAssets())
			{
				TextAsset script = obj as TextAsset;
				if (script != null)
				{
					LuaSvrManager.GetInstance().AddScript(script.name, script.text);
				}
			}
			bundle.Unload(true);
			done();
		}
	}
}
