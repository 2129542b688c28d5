using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Hot update: where the remote res_version differs from the local one, downloads each file
	/// whose md5 differs from the local manifest's, one after another, then stores the new manifest
	/// and res_version. A file that still fails after its tries stops the update.
	/// </summary>
	public class AssetUpdater
	{
		private GameContext ctx;
		private Action done;
		private byte[] remoteVersionBytes;
		private List<VersionAsset> toDownloadList = new List<VersionAsset>();
		private int total;

		public AssetUpdater(Action done)
		{
			this.done = done;
			this.ctx = GameContext.GetInstance();
		}

		public void DoCheck()
		{
			if (string.IsNullOrEmpty(ctx.RemoteResVersion) || ctx.RemoteResVersion == ctx.ResVersion)
			{
				done();
				return;
			}
			ctx.LoadingPage.Progress("正在检查资源更新...", 0);
			Request(ctx.PatchPath + "/" + ctx.RemoteResVersion + "/" + CompressHelper.GetVersionJson, null, OnRemoteVersionLoaded);
		}

		private void Request(string url, string args, Action<WWW, string> succeCallback)
		{
			RequestInfo info = new RequestInfo();
			info.useRandom = false;
			info.path = url;
			info.args = args;
			info.succeCallback = succeCallback;
			info.failCallback = (msg) => Fail(url, msg);
			info.alertTxt = string.Empty;
			info.tryCount = 3;
			new HttpRequest(info).Download();
		}

		private void OnRemoteVersionLoaded(WWW www, string args)
		{
			remoteVersionBytes = www.bytes;
			www.Dispose();
			VersionReader local = new VersionReader(false, ctx.LocalResPath + "/" + CompressHelper.GetVersionJson);
			VersionReader remote = new VersionReader(true, null, remoteVersionBytes);
			foreach (VersionAsset asset in remote.list)
			{
				VersionAsset old;
				if (!local.dict.TryGetValue(asset.Path, out old) || old.Md5 != asset.Md5)
				{
					toDownloadList.Add(asset);
				}
			}
			total = toDownloadList.Count;
			DownloadAsset();
		}

		/// <summary>
		/// Downloads the head of the list; each success removes it and calls this again.
		/// </summary>
		private void DownloadAsset()
		{
			if (toDownloadList.Count > 0)
			{
				VersionAsset asset = toDownloadList[0];
				int index = total - toDownloadList.Count;
				ctx.LoadingPage.Progress(string.Format("正在更新资源({0}/{1})", index + 1, total), (float)index / total);
				Request(ctx.PatchPath + "/" + asset.PatchVersion + "/" + asset.Path, asset.Path, DownloadCompleted);
			}
			else
			{
				Finish();
			}
		}

		private void DownloadCompleted(WWW www, string path)
		{
			string localFile = ctx.LocalResPath + "/" + path;
			Directory.CreateDirectory(Path.GetDirectoryName(localFile));
			File.WriteAllBytes(localFile, www.bytes);
			www.Dispose();
			toDownloadList.RemoveAt(0);
			DownloadAsset();
		}

		/// <summary>
		/// The manifest and res_version are written only once every file is in, so a broken update
		/// is tried again on the next start.
		/// </summary>
		private void Finish()
		{
			File.WriteAllBytes(ctx.LocalResPath + "/" + CompressHelper.GetVersionJson, remoteVersionBytes);
			ctx.ResVersion = ctx.RemoteResVersion;
			string settingPath = ctx.LocalResPath + "/" + CompressHelper.GetBaseSettingJson;
			if (File.Exists(settingPath))
			{
				string text = File.ReadAllText(settingPath);
				text = CSPreLoadConfig.resPattern.Replace(text, "\"res_version\":\"" + ctx.ResVersion + "\"");
				File.WriteAllText(settingPath, text);
			}
			ctx.LoadingPage.Progress("资源更新完成", 1);
			done();
		}

		private void Fail(string url, string msg)
		{
			Log.Error("资源更新失败:" + url + " " + msg);
			ctx.LoadingPage.Progress("资源更新失败，请检查网络后重启游戏:" + msg, (float)(total - toDownloadList.Count) / Math.Max(total, 1));
		}
	}
}
