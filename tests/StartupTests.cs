using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using Game.Asset;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start-up steps, each driven on its own on a booted device with a local HTTP server as
	/// the CDN.
	/// </summary>
	[Collection("Game")]
	public class StartupTests : IDisposable
	{
		readonly string apk;
		readonly string device;
		readonly string res;
		readonly GameContext ctx;
		readonly Cdn cdn = new Cdn();

		public StartupTests()
		{
			string root = Path.Combine(Path.GetTempPath(), "startup-" + Guid.NewGuid().ToString("N"));
			apk = root + "/apk";
			device = root + "/device";
			res = device + "/res";
			Directory.CreateDirectory(apk + "/assets");
			Directory.CreateDirectory(res);
			Engine.BootDevice(apk, device);
			ResetContext();
			ctx = GameContext.GetInstance();
			// The steps need the paths and the loader that GameContext.Activate would make.
			Set(ctx, "localResPath", res);
			Set(ctx, "loaderManager", new GameObject("Loader").AddComponent<LoaderManager>());
			AssetManager.LocalResPath = res;
			ctx.ConvertLocalBaseSetting(new BaseSetting(Setting("3", "1")));
		}

		public void Dispose()
		{
			cdn.Dispose();
			ResetContext();
			Directory.Delete(Path.GetDirectoryName(apk), true);
		}

		[Fact]
		public void FirstStartSetsUpFolderAndSameApkKeepsIt()
		{
			byte[] manifest = Manifest("a.single", "1", "A");
			File.WriteAllText(apk + "/assets/" + CompressHelper.GetBaseSettingJson, Setting("3", "1"));
			File.WriteAllBytes(apk + "/assets/" + CompressHelper.GetVersionJson, manifest);
			RunLocalApkCheck();
			Assert.Equal("3", File.ReadAllText(res + "/" + CompressHelper.GetFirstSetupTag));
			Assert.Equal(manifest, File.ReadAllBytes(res + "/" + CompressHelper.GetVersionJson));

			File.WriteAllText(res + "/b.single", "patched");
			RunLocalApkCheck();
			Assert.True(File.Exists(res + "/b.single"));
		}

		[Fact]
		public void NewApkVersionInEncodedSettingResetsFolder()
		{
			byte[] key = Encoding.UTF8.GetBytes(CompressHelper.GetKeyStr);
			byte[] setting = Encoding.UTF8.GetBytes(Setting("4", "1"));
			for (int i = 0; i < setting.Length; i++) setting[i] ^= key[i % key.Length];
			File.WriteAllBytes(apk + "/assets/" + CompressHelper.GetBaseSettingJson, setting);
			File.WriteAllBytes(apk + "/assets/" + CompressHelper.GetVersionJson, Manifest("a.single", "1", "A"));
			File.WriteAllText(res + "/" + CompressHelper.GetFirstSetupTag, "3");
			File.WriteAllText(res + "/old.single", "old");
			RunLocalApkCheck();
			Assert.False(File.Exists(res + "/old.single"));
			Assert.Equal("4", File.ReadAllText(res + "/" + CompressHelper.GetFirstSetupTag));
			Assert.True(File.Exists(res + "/" + CompressHelper.GetVersionJson));
		}

		[Fact]
		public void GreaterRemoteApkVersionDownloadsAndInstalls()
		{
			cdn.Files["/setting"] = Encoding.UTF8.GetBytes(Setting("4", "1"));
			cdn.Files["/game.apk"] = new byte[] { 1, 2, 3 };
			string install = null;
			Engine.JavaMethods["SdkCallFunc"] = a => install = (string)a[0];
			ctx.ApkTmpPath = device + "/new.apk";
			bool ended = RunRemoteApkCheck(() => install != null);
			Assert.False(ended);
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(ctx.ApkTmpPath));
			Assert.Contains("InstallApk", install);
			Assert.Contains("new.apk", install);
		}

		[Fact]
		public void SameRemoteApkVersionEndsWithRemoteResVersion()
		{
			cdn.Files["/setting"] = Encoding.UTF8.GetBytes(Setting("3", "7"));
			ctx.ApkTmpPath = device + "/new.apk";
			Assert.True(RunRemoteApkCheck(null));
			Assert.False(File.Exists(ctx.ApkTmpPath));
			Assert.Equal("7", ctx.RemoteResVersion);
		}

		[Fact]
		public void UpdaterFetchesOnlyChangedFilesAndWritesResVersion()
		{
			File.WriteAllBytes(res + "/" + CompressHelper.GetVersionJson, Manifest("a.single", "1", "A", "b.single", "1", "B"));
			File.WriteAllText(res + "/" + CompressHelper.GetBaseSettingJson, Setting("3", "1"));
			byte[] remote = Manifest("a.single", "1", "A", "b.single", "2", "B2", "c.single", "2", "C");
			cdn.Files["/android_patch/2/" + CompressHelper.GetVersionJson] = remote;
			cdn.Files["/android_patch/2/b.single"] = Encoding.UTF8.GetBytes("b2");
			cdn.Files["/android_patch/2/c.single"] = Encoding.UTF8.GetBytes("c2");
			Assert.True(RunUpdater());
			Assert.DoesNotContain("/android_patch/1/a.single", cdn.Requests);
			Assert.Equal("b2", File.ReadAllText(res + "/b.single"));
			Assert.Equal("c2", File.ReadAllText(res + "/c.single"));
			Assert.Equal(remote, File.ReadAllBytes(res + "/" + CompressHelper.GetVersionJson));
			Assert.Equal("2", ctx.ResVersion);
			Assert.Equal("2", new BaseSetting(File.ReadAllText(res + "/" + CompressHelper.GetBaseSettingJson)).ResVersion);
		}

		[Fact]
		public void UpdaterStopsWithErrorWhenAFileFails()
		{
			File.WriteAllBytes(res + "/" + CompressHelper.GetVersionJson, Manifest("a.single", "1", "A"));
			File.WriteAllText(res + "/" + CompressHelper.GetBaseSettingJson, Setting("3", "1"));
			cdn.Files["/android_patch/2/" + CompressHelper.GetVersionJson] = Manifest("a.single", "2", "A2");
			Text msg = new GameObject("MSG").AddComponent<Text>();
			Assert.False(RunUpdater(msg));
			Assert.Contains("404", msg.text);
			Assert.Equal("1", ctx.ResVersion);
			Assert.Equal("1", new BaseSetting(File.ReadAllText(res + "/" + CompressHelper.GetBaseSettingJson)).ResVersion);
		}

		[Fact]
		public void HotswapScriptRunsAfterTheScripts()
		{
			cdn.Files["/android/hotswap.lua"] = Encoding.UTF8.GetBytes("hot = x + 1");
			ctx.NeedHotswap = true;
			bool done = false;
			new HotswapProcessor(() => done = true).Deal();
			Assert.True(Engine.RunUntil(() => done, 2000));
			LuaSvrManager lua = LuaSvrManager.GetInstance();
			lua.Initialize(null, null);
			lua.AddScript("main", "x = 41");
			lua.SetupFiles();
			ctx.hotswapLuaTxt = null;
			Assert.Equal(42.0, lua.LuaState.doString("return hot"));
		}

		[Fact]
		public void LuaBundleScriptsReachLua()
		{
			File.WriteAllText(apk + "/assets/lua.folder", Bundle("util", "return 5"));
			bool done = false;
			new CSLuaAssetLoader(ctx, () => done = true).Load();
			Assert.True(Engine.RunUntil(() => done, 100));
			LuaSvrManager.GetInstance().Initialize(null, null);
			Assert.Equal(5.0, LuaSvrManager.GetInstance().LuaState.doString("return require 'util'"));
		}

		[Fact]
		public void SubpackageBundleLoadedFromCdnBecomesLocal()
		{
			File.WriteAllText(apk + "/assets/" + CompressHelper.GetSubpackJson, "{\"version\": \"9\", \"files\": [\"sub$a.single\"]}");
			cdn.Files["/subpatch_android/9/sub$a.single"] = Encoding.UTF8.GetBytes(Bundle("a", "sub"));
			CSSubpackageManager sub = CSSubpackageManager.GetInstance();
			bool done = false;
			sub.Init(() => done = true);
			Assert.True(Engine.RunUntil(() => done, 100));
			Assert.True(sub.IsSubpackage);
			Assert.True(sub.HaveSubpackagePhysicalFile("sub$a.single"));
			Assert.False(sub.HaveSubpackagePhysicalFile("other.single"));

			ctx.PreLoadConfig = new CSPreLoadConfig();
			AssetRecordScriptableObject record = new AssetRecordScriptableObject();
			record.logicPaths = new string[] { "Sub/a.txt" };
			record.physicalPaths = new string[] { "sub$a.single" };
			AssetRecord.Initialize(record);
			AssetManager.GetInstance();
			AssetManager.GetObject("Sub/a.txt", 0, o => { });
			Assert.True(Engine.RunUntil(() => File.Exists(res + "/sub$a.single"), 2000));
			Assert.False(sub.HaveSubpackagePhysicalFile("sub$a.single"));
		}

		/// <summary>
		/// A fresh context and asset loader: a boot drops the old loader's coroutines, and the
		/// game started after these tests must not see their settings.
		/// </summary>
		static void ResetContext()
		{
			Set(typeof(GameContext), "instance", null);
		}

		void RunLocalApkCheck()
		{
			bool ended = false;
			CheckLocalApkVersionProcessor p = new CheckLocalApkVersionProcessor(ctx);
			p.AddEndEvent(() => ended = true);
			p.Deal();
			Assert.True(Engine.RunUntil(() => ended, 100));
		}

		bool RunRemoteApkCheck(Func<bool> until)
		{
			bool ended = false;
			ctx.ConvertLocalBaseSetting(new BaseSetting(Setting("3", "1", "\"check_apk\": \"true\", ")));
			ctx.LoadingPage = new CSLoadingPage();
			CheckRemotApkProcessor p = new CheckRemotApkProcessor(ctx);
			p.AddEndEvent(() => ended = true);
			p.Deal();
			Engine.RunUntil(() => ended || (until != null && until()), 2000);
			return ended;
		}

		/// <summary>Runs the updater to version 2 with a loading page whose message is msg.</summary>
		bool RunUpdater(Text msg = null)
		{
			CSLoadingPage page = new CSLoadingPage();
			Set(page, "msg", msg ?? new GameObject("MSG").AddComponent<Text>());
			Set(page, "progressBar", new GameObject("Bar").AddComponent<Slider>());
			Set(page, "isInit", true);
			ctx.LoadingPage = page;
			ctx.ResVersion = "1";
			ctx.RemoteResVersion = "2";
			bool done = false;
			new AssetUpdater(() => done = true).DoCheck();
			Engine.RunUntil(() => done || (msg != null && msg.text.Contains("404")), 2000);
			return done;
		}

		string Setting(string apkVersion, string resVersion, string extra = "")
		{
			return "{\"apk_version\": \"" + apkVersion + "\", \"res_version\": \"" + resVersion + "\", " + extra
				+ "\"check_apk_path\": \"" + cdn.Url + "/setting\", \"download_apk_path\": \"" + cdn.Url + "/game.apk\", "
				+ "\"cdn_path\": \"" + cdn.Url + "\", \"theone_cdn_path\": \"" + cdn.Url + "\"}";
		}

		/// <summary>The GZipped manifest of (path, patchVersion, md5) triples.</summary>
		static byte[] Manifest(params string[] e)
		{
			StringBuilder sb = new StringBuilder("[");
			for (int i = 0; i < e.Length; i += 3)
			{
				sb.Append(i > 0 ? "," : "").AppendFormat("{{\"path\":\"{0}\",\"patchVersion\":\"{1}\",\"size\":\"1\",\"md5\":\"{2}\"}}", e[i], e[i + 1], e[i + 2]);
			}
			MemoryStream ms = new MemoryStream();
			using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
			{
				byte[] json = Encoding.UTF8.GetBytes(sb.Append("]").ToString());
				zip.Write(json, 0, json.Length);
			}
			return ms.ToArray();
		}

		static string Bundle(string name, string text)
		{
			return "UnityFS-test-bundle-header-[{\"type\": \"UnityEngine.TextAsset\", \"name\": \"" + name + "\", \"text\": \"" + text + "\"}]";
		}

		static void Set(object target, string field, object value)
		{
			Type type = target as Type ?? target.GetType();
			type.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(target is Type ? null : target, value);
		}
	}
}
