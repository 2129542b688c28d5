/*
 * Exercises the GameContext calls that Lua uses, on one sample game that the class fixture starts
 * and every test here shares. It covers remote text and data from the test CDN, the alert after
 * failed fetches, sprites and textures, frame-delayed actions, folder scans and the md5 check of
 * local bundles. Tests pump frames until their callbacks fire and read the CDN's request log to
 * count fetches.
 */
using System;
using System.IO;
using System.Text;
using Game.Asset;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The calls that the game's Lua makes into GameContext, on the started sample game.</summary>
	[Collection("Game")]
	public class GameContextTests : IClassFixture<StartedGame>
	{
		readonly StartedGame game;
		readonly GameContext ctx = GameContext.GetInstance();

		public GameContextTests(StartedGame game)
		{
			this.game = game;
		}

		[Fact]
		public void RemoteTextAndData_ComeFromCdn_MissingGivesErrorOrNull()
		{
			game.Cdn.Files["/a.txt"] = Encoding.UTF8.GetBytes("hello");
			string text = null;
			ctx.GetRemoteTxtWithAlertTxt(game.Cdn.Url + "/a.txt", t => text = t, 1, string.Empty);
			Assert.Equal("hello", StartedGame.Wait(() => text));

			text = null;
			// With two tries, the missing file is fetched exactly twice before the callback gets
			// an error: string.
			ctx.GetRemoteTxtWithAlertTxt(game.Cdn.Url + "/none.txt", t => text = t, 2, string.Empty);
			Assert.StartsWith("error:", StartedGame.Wait(() => text));
			Assert.Equal(2, game.Cdn.Count("/none.txt"));

			WWW www = null;
			bool called = false;
			ctx.GetRemoteData(game.Cdn.Url + "/a.txt", w => www = w);
			Assert.Equal("hello", StartedGame.Wait(() => www).text);
			ctx.GetRemoteData(game.Cdn.Url + "/none.dat", w => { called = true; www = w; });
			// www still holds the earlier WWW, so a null here proves the callback ran and passed
			// null.
			Engine.RunUntil(() => called, 3000, 2);
			Assert.Null(www);
		}

		[Fact]
		public void GetRemoteTxt_AlertsAfterItsTries_RetryFetchesAgain_CancelGivesError()
		{
			string text = null;
			ctx.GetRemoteTxt(game.Cdn.Url + "/late.txt", t => text = t, 2);
			// Once both tries fail, an alert panel appears under BaseCanvas instead of a callback;
			// Retry closes it at once and fetches again, now finding the file.
			GameObject panel = StartedGame.Wait(() => GameObject.Find("AlertWindow"));
			Assert.Equal(2, game.Cdn.Count("/late.txt"));
			Assert.Same(ctx.BaseCanvas.transform, panel.transform.parent);

			game.Cdn.Files["/late.txt"] = Encoding.UTF8.GetBytes("late");
			panel.transform.Find("RetryButton").GetComponent<Button>().onClick.Invoke();
			Assert.Null(GameObject.Find("AlertWindow"));
			Assert.Equal("late", StartedGame.Wait(() => text));

			text = null;
			ctx.GetRemoteTxt(game.Cdn.Url + "/never.txt", t => text = t, 1);
			// Cancel on the alert gives the callback an error: string instead of another fetch.
			StartedGame.Wait(() => GameObject.Find("AlertWindow")).transform.Find("CancelButton").GetComponent<Button>().onClick.Invoke();
			Assert.StartsWith("error:", StartedGame.Wait(() => text));
		}

		[Fact]
		public void SpritesAndTextures_FromPatchPathAndApk_MissingGivesNull()
		{
			byte[] png = File.ReadAllBytes(Program.sampleAssets + "/I18NLogo_tjj.png");
			ctx.RemoteResVersion = "7";
			// With RemoteResVersion set to 7, the sprite is fetched from /android_patch/7/ on the
			// CDN.
			game.Cdn.Files["/android_patch/7/logo.png"] = png;
			UnityEngine.Object sprite = null;
			bool called = false;
			ctx.LoadRemoteSpriteRes("logo.png", o => sprite = o);
			Assert.Equal(46f, ((Sprite)StartedGame.Wait(() => sprite)).rect.width);
			ctx.LoadRemoteSpriteRes("none.png", o => { called = true; sprite = o; });
			Engine.RunUntil(() => called, 3000, 2);
			// sprite still holds the first sprite, so null proves the callback passed null.
			Assert.Null(sprite);

			Texture texture = null;
			// Read from the APK's streaming assets at the given 46 by 18 size; the height read
			// back must be 18.
			ctx.GetStreamingAssetsData("I18NLogo_tjj.png", t => texture = t, 46, 18);
			Assert.Equal(18, StartedGame.Wait(() => texture).height);
			called = false;
			ctx.GetStreamingAssetsData("none.png", t => { called = true; texture = t; }, 4, 4);
			Engine.RunUntil(() => called, 3000, 2);
			Assert.Null(texture);
		}

		[Fact]
		public void Utilities_PortraitCamera_ActionAfterNFrames_ScanWithPrefix()
		{
			// A portrait report is stored landscape, so the scales stay those of 1280x720.
			Engine.BootDevice(game.Apk, game.Device, 720, 1280);
			ctx.CameraInit();
			Engine.BootDevice(game.Apk, game.Device);
			Assert.Equal(0.75f, ctx.ScreenScaleX);
			Assert.Equal(0.75f, ctx.ScreenScaleY);

			bool ran = false;
			// With a count of 3, the action runs on the third frame after the call and not before.
			ctx.InvokeNextNFrame(() => ran = true, 3);
			Engine.RunFrame();
			Engine.RunFrame();
			Assert.False(ran);
			Engine.RunFrame();
			Assert.True(ran);

			Directory.CreateDirectory(game.Root + "/scan/ui");
			File.WriteAllText(game.Root + "/scan/a.txt", "a");
			File.WriteAllText(game.Root + "/scan/ui/b.png", "b");
			System.Collections.Generic.Dictionary<string, bool> dict = new System.Collections.Generic.Dictionary<string, bool>();
			GameContext.ScanLocalDir(dict, "pre/", new DirectoryInfo(game.Root + "/scan"));
			// Keys are the prefix plus the path relative to the scanned folder, with / between
			// folders; the root's file must come before the subfolder's.
			Assert.Equal(new[] { "pre/a.txt", "pre/ui/b.png" }, dict.Keys);
		}

		[Fact]
		public void DoCheckAssetMd5_RedownloadsChangedFile_AndRetriesAFailedOneByTimer()
		{
			string name = "prefabs$ui$main$mainpanel.prefab.single";
			byte[] good = File.ReadAllBytes(Program.sampleAssets + "/" + name);
			// The device copy no longer matches, and the CDN has no copy yet. Waiting for three
			// requests shows that failed fetches are retried by timer; the good bytes are then
			// served and must replace the local file.
			File.WriteAllText(game.Res + "/" + name, "changed");
			AssetManager.AddLocalAsset(name);

			string result = null;
			ctx.DoCheckAssetMd5(r => result = r);
			Assert.True(Engine.RunUntil(() => game.Cdn.Count("/android_patch/1/" + name) == 3, 3000, 2));
			game.Cdn.Files["/android_patch/1/" + name] = good;
			Assert.Equal("success", StartedGame.Wait(() => result, 20000));
			Assert.Equal(good, File.ReadAllBytes(game.Res + "/" + name));
		}
	}
}
