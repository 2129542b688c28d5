/*
 * Runs the game's start-up chain end to end on a sample of each test's own. Each test alters the
 * APK's assets, the files its CDN serves or the device folder, then starts the game or boots it
 * and polls the engine. It then checks the Res folder, the CDN's request log and the shared
 * GameContext. CheckApk turns on the remote-setting check, and PatchManifest builds on it to serve
 * a res_version 2 manifest that differs only in the tips bundle. Dispose resets the context fields
 * the tests change. The "Game" collection keeps these tests from running in parallel with each
 * other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Game.Asset;
using Game.Logic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start-up steps, each run through the start as the host joins it, on an APK, device
	/// folder and CDN of the test's own.
	/// </summary>
	[Collection("Game")]
	public class StartupTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance per test, so each test gets a new game built from
		/// Program.sampleAssets.
		/// </summary>
		readonly StartedGame game = new StartedGame(Program.sampleAssets);
		readonly GameContext ctx = GameContext.GetInstance();
		/// <summary>
		/// These are the file names under which the sample keeps these two bundles in the APK, in
		/// Res and on the CDN.
		/// </summary>
		const string Tips = "single$txt$loading_tips_config.txt.single";
		const string MainPanel = "prefabs$ui$main$mainpanel.prefab.single";

		public void Dispose()
		{
			// A device starts the game in a new process; this one starts it again and again, so
			// what the remote setting or launch config changed goes back to its default.
			ctx.NeedHotswap = true;
			ctx.CheckVerify = "false";
			ctx.RemoteResVersion = null;
			game.Dispose();
		}

		[Fact]
		public void FirstStartSetsUpFolder_SameApkKeepsIt_NewEncodedApkVersionResetsIt()
		{
			// The first start writes the first-setup tag as "1" and copies the APK's version
			// manifest into Res byte for byte.
			Assert.Equal(0, game.Start());
			Assert.Equal("1", File.ReadAllText(game.Res + "/" + CompressHelper.GetFirstSetupTag));
			Assert.Equal(File.ReadAllBytes(game.Assets + "/" + CompressHelper.GetVersionJson), File.ReadAllBytes(game.Res + "/" + CompressHelper.GetVersionJson));

			// This marker stands for a patched bundle; a second start with the same apk_version
			// must leave Res as it is.
			File.WriteAllText(game.Res + "/patched.single", "patched");
			Assert.Equal(0, game.Start());
			Assert.True(File.Exists(game.Res + "/patched.single"));

			string settingFile = game.Assets + "/" + CompressHelper.GetBaseSettingJson;
			byte[] key = Encoding.UTF8.GetBytes(CompressHelper.GetKeyStr);
			// The setting is written back XORed with the key repeated cyclically, so with a 4-byte
			// key, byte 5 is XORed with key[1].
			byte[] setting = Encoding.UTF8.GetBytes(File.ReadAllText(settingFile).Replace("\"apk_version\": \"1\"", "\"apk_version\": \"4\""));
			for (int i = 0; i < setting.Length; i++) setting[i] ^= key[i % key.Length];
			File.WriteAllBytes(settingFile, setting);
			Assert.Equal(0, game.Start());
			// A different apk_version wipes Res and rewrites the tag with the new version.
			Assert.False(File.Exists(game.Res + "/patched.single"));
			Assert.Equal("4", File.ReadAllText(game.Res + "/" + CompressHelper.GetFirstSetupTag));
		}

		[Fact]
		public void GreaterRemoteApkVersion_DownloadsTheApkAndHandsItToTheDevice()
		{
			// The remote apk_version is 2 and the local one is 1, so the chain takes the download
			// path.
			CheckApk("2", "1");
			game.Cdn.Files["/game.apk"] = new byte[] { 1, 2, 3 };
			Assert.Equal(0, game.Start());
			// The chain stops before loading the Main scene.
			Assert.NotEqual("Main", Application.loadedLevelName);
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(game.Device + "/xcqy_download.apk"));
			Assert.Equal("下载完成，正在安装...", StartedGame.PageText("MSG"));
		}

		[Fact]
		public void RemoteSetting_MovesThePathsUnderItsCdn_AndTurnsHotswapOff()
		{
			// cdn_path and theone_cdn_path both point at /moved, and the extra fields are spliced
			// in ahead of download_apk_path.
			CheckApk("1", "1", game.Cdn.Url + "/moved", "\"server_list_path\": \"" + game.Cdn.Url + "/servers\", \"needhotswap\": \"false\", ");
			Assert.Equal(0, game.Start());
			// The remote and patch paths are the cdn path with "/android" and "/android_patch"
			// appended.
			Assert.Equal(game.Cdn.Url + "/moved/android", ctx.RemotePath);
			Assert.Equal(game.Cdn.Url + "/moved/android_patch", ctx.PatchPath);
			Assert.Equal(game.Cdn.Url + "/servers", ctx.ServerListPath);
			// needhotswap "false" means hotswap.lua is never requested.
			Assert.DoesNotContain(game.Cdn.Requests, r => r.EndsWith("hotswap.lua"));
		}

		[Fact]
		public void GreaterRemoteResVersion_FetchesOnlyTheChangedFile_ThenStoresManifestAndResVersion()
		{
			byte[] tips = File.ReadAllBytes(game.Assets + "/" + Tips);
			// Changing one byte makes only this bundle's md5 differ from the APK's manifest.
			tips[tips.Length - 10] = (byte)'X';
			byte[] manifest = PatchManifest(tips);
			game.Cdn.Files["/android_patch/2/" + Tips] = tips;
			Assert.Equal(0, game.Start());
			// Only the manifest and then the changed bundle are fetched, in that order; bundles
			// whose md5 still matches are not fetched again.
			Assert.Equal(new[] { "/android_patch/2/" + CompressHelper.GetVersionJson, "/android_patch/2/" + Tips }, game.Cdn.Requests.FindAll(r => r.StartsWith("/android_patch/")));
			Assert.Equal(tips, File.ReadAllBytes(game.Res + "/" + Tips));
			Assert.Equal(manifest, File.ReadAllBytes(game.Res + "/" + CompressHelper.GetVersionJson));
			// The base setting in Res now records the remote res_version.
			Assert.Equal("2", new BaseSetting(File.ReadAllText(game.Res + "/" + CompressHelper.GetBaseSettingJson)).ResVersion);
		}

		[Fact]
		public void AFailedPatchFile_StopsTheStartWithItsError_AndKeepsManifestAndResVersion()
		{
			// The manifest names new tips bytes, but no file is served at that patch path.
			PatchManifest(Encoding.UTF8.GetBytes("changed"));
			game.ClearScene();
			Program.Boot(game.Apk, game.Device);
			// Waits up to 3000 for the start page's MSG to show the 404.
			Assert.True(Engine.RunUntil(() => ctx.BaseCanvas != null && ctx.BaseCanvas.transform.Find("StartPage") != null && StartedGame.PageText("MSG").Contains("404"), 3000));
			Assert.NotEqual("Main", Application.loadedLevelName);
			// After the failure, Res still holds the APK's manifest and res_version "1".
			Assert.Equal(File.ReadAllBytes(game.Assets + "/" + CompressHelper.GetVersionJson), File.ReadAllBytes(game.Res + "/" + CompressHelper.GetVersionJson));
			Assert.Equal("1", new BaseSetting(File.ReadAllText(game.Res + "/" + CompressHelper.GetBaseSettingJson)).ResVersion);
		}

		[Fact]
		public void LaunchConfig_RenamesFiles_RemapsJavaIds_AndAReviewEndTimeAheadSkipsHotswapAndPatchFetches()
		{
			// Without this bundle in the APK, and with patch fetches skipped, nothing can supply
			// it.
			File.Delete(game.Assets + "/" + MainPanel);
			// The loading page's background for game qa7 is in the APK only under its new name.
			File.Move(game.Assets + "/loading_page_bg_tjj.jpg", game.Assets + "/qa7_bg.jpg");
			File.WriteAllText(game.Assets + "/" + CompressHelper.projectionConfigForResName, "GameName|xxwy|-\nqa7_bg.jpg|loading_page_bg_qa7.jpg|-\n");
			long endTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
			// Switches the game name from tjj to qa7 and turns IsChangeResName on. It also adds an
			// end time an hour ahead and platform-id mappings at the front of the config's array.
			StartedGame.Edit(game.Assets + "/normalConfigForStart", s => s.Replace("\"tjj\"", "\"qa7\"").Replace("\"IsChangeResName\": \"0\"", "\"IsChangeResName\": \"1\"")
				.Insert(s.IndexOf('[') + 1, "{\"TestEndTime\": \"" + endTime + "\"}, {\"PlatFormInfoData\": {\"PlatFormId\": {\"sy|74\": \"qa-id\"}, "
					+ "\"SubPlatFormId\": {\"666\": \"qa-sub\"}, \"PlatFormName\": {\"syrh|74\": \"qa-name\"}}},"));
			Assert.Equal(0, game.Start());
			// A sprite is set, so the renamed background was found through the projection config.
			Assert.NotNull(ctx.BaseCanvas.transform.Find("StartPage/LoadingBg").GetComponent<Image>().sprite);
			// Each id comes from its mapping's value.
			Assert.Equal("qa-id qa-sub qa-name", ctx.PlatformChannleId + " " + ctx.ChannelGroupId + " " + ctx.PlatformName);
			Assert.True(GameContext.IsVerifyForCS);
			Assert.DoesNotContain(game.Cdn.Requests, r => r.EndsWith("hotswap.lua"));
			Assert.Null(LoadMainPanel());
			Assert.DoesNotContain(game.Cdn.Requests, r => r.EndsWith(MainPanel));
		}

		[Fact]
		public void ABundleInNeitherApkNorManifest_LoadsAsNull()
		{
			// LayOut rebuilds the APK folder from the copy, so its manifest no longer lists the
			// deleted bundle.
			string source = game.CopySample();
			File.Delete(source + "/" + MainPanel);
			Directory.Delete(game.Assets, true);
			Program.LayOut(source, game.Assets);
			// The rebuilt base setting is pointed back at the test's own servers.
			game.PointAtOwnServers(game.Assets, CompressHelper.GetBaseSettingJson);
			Assert.Equal(0, game.Start());
			Assert.Null(LoadMainPanel());
		}

		[Fact]
		public void ABaseSettingThatCannotBeLoaded_LetsTheChainGoOnToTheLoadingPage()
		{
			File.Delete(game.Assets + "/" + CompressHelper.GetBaseSettingJson);
			game.ClearScene();
			Program.Boot(game.Apk, game.Device);
			// The canvas is looked up before polling, so Boot must have created BaseCanvas
			// already.
			Transform canvas = GameObject.Find("BaseCanvas").transform;
			Assert.True(Engine.RunUntil(() => canvas.Find("StartPage") != null, 3000));
		}

		[Fact]
		public void SubpackageBundle_ComesFromTheCdnOnce_ThenFromTheDevice()
		{
			string bundle = MainPanel;
			string source = game.CopySample();
			// The bundle exists only on the CDN under subpackage version 5, as the list written
			// below names it.
			game.Cdn.Files["/subpatch_android/5/" + bundle] = File.ReadAllBytes(source + "/" + bundle);
			File.Delete(source + "/" + bundle);
			File.WriteAllText(source + "/named/SubpackageList.json", "{\"version\": \"5\", \"files\": [\"" + bundle + "\"]}");
			Directory.Delete(game.Assets, true);
			Program.LayOut(source, game.Assets);
			game.PointAtOwnServers(game.Assets, CompressHelper.GetBaseSettingJson);

			Assert.Equal(0, game.Start());
			// The first start stores the downloaded bundle in Res.
			Assert.Equal(game.Cdn.Files["/subpatch_android/5/" + bundle], File.ReadAllBytes(game.Res + "/" + bundle));
			Assert.Equal(0, game.Start());
			Assert.True(AssetManager.PoolHasAssetByPhysicalPath(bundle));
			// The second start takes the bundle from the device, so the CDN served it just once.
			Assert.Equal(1, game.Cdn.Count("/subpatch_android/5/" + bundle));
		}

		/// <summary>The sample's main panel through the asset manager, as the game's Lua loads it.</summary>
		static UnityEngine.Object LoadMainPanel()
		{
			bool called = false;
			UnityEngine.Object result = null;
			// The path is given in the form Lua uses, not as the physical file name.
			AssetManager.GetObject("Prefabs/UI/Main/MainPanel.prefab", 0, o => { called = true; result = o; });
			// Fails with "no callback" if the callback hasn't run by the end of the wait.
			Assert.True(Engine.RunUntil(() => called, 3000, 2), "no callback");
			return result;
		}

		/// <summary>Switches check_apk on, with a remote setting of these versions on the test's CDN.</summary>
		void CheckApk(string apkVersion, string resVersion, string cdn = null, string extra = "")
		{
			StartedGame.Edit(game.Assets + "/" + CompressHelper.GetBaseSettingJson, s => s.Replace("\"check_apk\": \"false\"", "\"check_apk\": \"true\""));
			cdn = cdn ?? game.Cdn.Url;
			// extra goes in raw, so a caller's text must end with ", " to keep the JSON valid.
			game.Cdn.Files["/remote_setting.json"] = Encoding.UTF8.GetBytes("{\"apk_version\": \"" + apkVersion + "\", \"res_version\": \"" + resVersion + "\", " + extra
				+ "\"download_apk_path\": \"" + game.Cdn.Url + "/game.apk\", \"cdn_path\": \"" + cdn + "\", \"theone_cdn_path\": \"" + cdn + "\"}");
		}

		/// <summary>Serves res_version 2: the APK's manifest with the tips bundle changed to these bytes.</summary>
		byte[] PatchManifest(byte[] tips)
		{
			CheckApk("1", "2");
			// The APK's manifest is stored compressed and decompresses to a JSON array of file
			// entries.
			JsonData manifest = JsonMapper.ToObject(Encoding.UTF8.GetString(Utils.Decompress(File.ReadAllBytes(game.Assets + "/" + CompressHelper.GetVersionJson))));
			for (int i = 0; i < manifest.Count; i++)
			{
				if (manifest[i]["path"].ToString() != Tips) continue;
				manifest[i]["patchVersion"] = "2";
				// The md5 is the Base64 of the raw MD5 digest of the new bytes.
				manifest[i]["md5"] = Convert.ToBase64String(MD5.HashData(tips));
			}
			// Returns the served bytes so a test can compare them with what Start stores in Res.
			return game.Cdn.Files["/android_patch/2/" + CompressHelper.GetVersionJson] = Program.GZip(Encoding.UTF8.GetBytes(manifest.ToJson()));
		}
	}
}
