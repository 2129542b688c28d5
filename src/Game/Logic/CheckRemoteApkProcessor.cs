using System;
using System.IO;
using LitJson;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Where check_apk is on, reads the remote base setting. A greater remote apk_version downloads
	/// the new APK and hands it to the device to install; the start-up chain stops there.
	/// </summary>
	public class CheckRemoteApkProcessor : IProcessor
	{
		private GameContext ctx;
		private Action endEvent;

		public CheckRemoteApkProcessor(GameContext ctx)
		{
			this.ctx = ctx;
		}

		public void Deal()
		{
			if (!ctx.CheckApk)
			{
				Fire();
				return;
			}
			ctx.GetRemoteTxt(ctx.CheckApkPath, OnRemoteSetting, 3);
		}

		public void AddEndEvent(Action action)
		{
			endEvent += action;
		}

		private void OnRemoteSetting(string text)
		{
			// A throw in here comes back as "error:", so nothing may be fired before it.
			if (text.StartsWith("error:"))
			{
				Log.Error("读取远程基础配置失败:" + text);
			}
			else
			{
				ctx.ConvertPhpBaseSetting(JsonMapper.ToObject(text));
				BaseSetting setting = new BaseSetting(text);
				ctx.ConvertRemoteBaseSetting(setting);
				if (long.Parse(setting.ApkVersion) > long.Parse(ctx.ApkVersion))
				{
					DownloadApk();
					return;
				}
			}
			// Next frame, out of the request callback's try, so a throw later in the chain can't
			// run it twice.
			ctx.InvokeNextFrame(Fire);
		}

		private void DownloadApk()
		{
			ctx.LoadingPage.Show("正在下载新版本安装包...");
			RequestInfo info = new RequestInfo();
			info.useRandom = false;
			info.path = ctx.DownloadApkPath;
			info.succeCallback = OnApkDownloaded;
			info.failCallback = (msg) => ctx.LoadingPage.Progress("下载安装包失败:" + msg, 0);
			info.alertTxt = "下载安装包失败，可能是网络不稳定，是否重试？";
			info.tryCount = 3;
			new HttpRequest(info).Download();
		}

		private void OnApkDownloaded(WWW www, string args)
		{
			File.WriteAllBytes(ctx.ApkTmpPath, www.bytes);
			www.Dispose();
			ctx.LoadingPage.Progress("下载完成，正在安装...", 1);
			ctx.SdkCallFunc("InstallApk", ctx.ApkTmpPath);
		}

		private void Fire()
		{
			if (endEvent != null) endEvent();
		}
	}
}
