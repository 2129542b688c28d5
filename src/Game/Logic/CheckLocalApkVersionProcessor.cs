using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Compares the APK's apk_version with the first-setup tag in LocalResPath. A missing or other
	/// tag means the folder belongs to no APK or an older one: it is emptied, the APK's version
	/// manifest is copied in and the tag is written.
	/// </summary>
	public class CheckLocalApkVersionProcessor : IProcessor
	{
		private GameContext ctx;
		private Action endEvent;
		private string apkVersion;

		public CheckLocalApkVersionProcessor(GameContext ctx)
		{
			this.ctx = ctx;
		}

		public void Deal()
		{
			LoadFromApk(CompressHelper.GetBaseSettingJson, OnBaseSetting);
		}

		public void AddEndEvent(Action action)
		{
			endEvent += action;
		}

		/// <summary>
		/// Always from the APK, never the local copy; in packed mode the bytes come through the
		/// bytes callback, and a file found in neither gives null.
		/// </summary>
		private void LoadFromApk(string file, Action<byte[]> callback)
		{
			string root = Application.platform == RuntimePlatform.Android ? Application.streamingAssetsPath : "file:///" + Application.streamingAssetsPath;
			LoadTask task = new LoadTask(root, LoadTask.ToLocalPath(file), (t) =>
			{
				byte[] bytes = t.www.bytes;
				t.www.Dispose();
				callback(bytes);
			}, (t) =>
			{
				t.www.Dispose();
				callback(null);
			});
			task.GetLoadTaskWithBytesFromABCallback = (t) => callback(t.bytesFromAB);
			ctx.LoaderManager.LoadFromStreaming(task);
		}

		private void OnBaseSetting(byte[] bytes)
		{
			if (bytes == null)
			{
				Log.Error("读取包内基础配置失败");
				Fire();
				return;
			}
			string jsonStr = Encoding.UTF8.GetString(bytes);
			// 兼容未加密的老APK
			if (!CSPreLoadConfig.apkPattern.IsMatch(jsonStr))
			{
				jsonStr = CSPreLoadConfig.DeCode(bytes, CompressHelper.GetKeyStr);
			}
			apkVersion = new BaseSetting(jsonStr).ApkVersion;

			string tagPath = ctx.LocalResPath + "/" + CompressHelper.GetFirstSetupTag;
			if (File.Exists(tagPath) && File.ReadAllText(tagPath) == apkVersion)
			{
				Fire();
				return;
			}
			// 新装或换了APK：清空本地资源目录
			if (Directory.Exists(ctx.LocalResPath))
			{
				Directory.Delete(ctx.LocalResPath, true);
			}
			Directory.CreateDirectory(ctx.LocalResPath);
			LoadFromApk(CompressHelper.GetVersionJson, OnVersionJson);
		}

		private void OnVersionJson(byte[] bytes)
		{
			if (bytes != null)
			{
				File.WriteAllBytes(ctx.LocalResPath + "/" + CompressHelper.GetVersionJson, bytes);
			}
			else
			{
				Log.Error("读取包内版本文件失败");
			}
			File.WriteAllText(ctx.LocalResPath + "/" + CompressHelper.GetFirstSetupTag, apkVersion);
			Fire();
		}

		private void Fire()
		{
			if (endEvent != null) endEvent();
		}
	}
}
