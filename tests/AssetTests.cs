/*
 * Builds a throwaway APK and device folder of fake bundles, boots the engine on them and checks
 * AssetManager: loading by logic path, reference counts, keeping bundles through an unload, and
 * timed removal of unreferenced bundles. The fixture runs once for the class. It writes the record
 * that maps each logic path to its bundles, sets AssetManager's static settings and loads the
 * record. The tests then share that one AssetManager state, so a bundle that one test loads can
 * still be pooled when the next test starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.Asset;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Boots the device once: the record and the atlas in the APK, the bag prefab in the device folder.
	/// </summary>
	public class AssetFixture
	{
		public AssetFixture()
		{
			// A fresh folder per run, so bundles left by an earlier run cannot be found.
			string root = Path.Combine(Path.GetTempPath(), "assettests_" + Guid.NewGuid().ToString("N"));
			string apk = root + "/apk";
			string res = root + "/device/res";
			Directory.CreateDirectory(apk + "/assets");
			Directory.CreateDirectory(res);

			// The two arrays pair by index: logicPaths[i] loads from the comma-separated bundles
			// in physicalPaths[i]. So T/Keep.prefab needs both t$keepdep.single and t$keep.single,
			// which gives the DontDestroy test a dependency to keep.
			string[] logicPaths = { "Prefabs/UI/TBag/Main.prefab", "Textures/UI/TAtlas", "T/Keep.prefab", "T/Drop.prefab", "T/Count.prefab", "T/Short.prefab", "T/Long.prefab" };
			string[] physicalPaths = { "t$atlas.folder,t$bag$main.prefab.single", "t$atlas.folder", "t$keepdep.single,t$keep.single", "t$drop.single", "t$countdep.single,t$count.single", "t$short.single", "t$long.single" };
			WriteBundle(apk + "/assets/_resources.asset", "{\"type\":\"Game.Asset.AssetRecordScriptableObject\",\"name\":\"assetrecord\",\"logicPaths\":"
				+ LitJson.JsonMapper.ToJson(logicPaths) + ",\"physicalPaths\":" + LitJson.JsonMapper.ToJson(physicalPaths) + "}");
			// The atlas holds the sprite, material and font that the bag prefab's Image and Text
			// name by key rather than hold.
			WriteBundle(apk + "/assets/t$atlas.folder", "{\"type\":\"UnityEngine.Texture2D\",\"name\":\"t_icon\",\"width\":4,\"height\":4},"
				+ "{\"type\":\"UnityEngine.Sprite\",\"name\":\"t_icon\",\"width\":4,\"height\":4},"
				+ "{\"type\":\"UnityEngine.Material\",\"name\":\"t_mat\"},{\"type\":\"UnityEngine.Font\",\"name\":\"t_font\"}");
			// Only the bag prefab goes to the device res folder and the rest sit in the APK
			// assets, so one load of Main.prefab reads from both places.
			WriteBundle(res + "/t$bag$main.prefab.single", "{\"type\":\"UnityEngine.GameObject\",\"name\":\"Main\",\"children\":["
				+ "{\"name\":\"Icon\",\"components\":[{\"type\":\"UnityEngine.UI.Image\",\"spriteKey\":\"t_icon\",\"materialKey\":\"t_mat\"}]},"
				+ "{\"name\":\"Label\",\"components\":[{\"type\":\"UnityEngine.UI.Text\",\"text\":\"Bag\",\"fontKey\":\"t_font\"}]}]}");
			foreach (string name in new string[] { "keepdep", "keep", "drop", "countdep", "count", "short", "long" })
			{
				WriteBundle(apk + "/assets/t$" + name + ".single", "{\"type\":\"UnityEngine.TextAsset\",\"name\":\"" + name + "\",\"text\":\"x\"}");
			}

			// The device is booted before AssetManager is configured and created, and the record
			// is loaded last, once LocalResPath and the local asset list are set.
			Engine.BootDevice(apk, root + "/device");
			GameContext.GetInstance().PreLoadConfig = new CSPreLoadConfig();
			CSPreLoadConfig.isCompressAssets = false;
			AssetManager.Editor = false;
			AssetManager.LocalResPath = res;
			AssetManager.AddLocalAsset("t$bag$main.prefab.single");
			AssetManager.GetInstance();
			// The interval is in seconds, as the timed test's clock checks show. Thirty keeps
			// unreferenced bundles pooled long enough for the other tests' asserts.
			AssetManager.ChangeDeleteAssetInterval(30);
			AssetTests.LoadRecord();
		}

		static void WriteBundle(string file, string entries)
		{
			File.WriteAllText(file, "UnityFS test bundle header 0000[" + entries + "]");
		}
	}

	/// <summary>
	/// Shares the Game collection with the other test classes, so xUnit runs them one after another
	/// rather than in parallel on the shared static engine and asset state.
	/// </summary>
	[Collection("Game")]
	public class AssetTests : IClassFixture<AssetFixture>
	{
		public AssetTests(AssetFixture fixture)
		{
		}

		internal static void LoadRecord()
		{
			bool done = false;
			AssetManager.GetAssetRecord("_resources.asset", () => done = true);
			Assert.True(Engine.RunUntil(() => done, 100));
		}

		/// <summary>
		/// Loads one logic path with the given hold time and pumps up to 200 frames for its
		/// callback, then gives whatever the callback passed, possibly null.
		/// </summary>
		static UnityEngine.Object Load(string logicPath, int holdTime = 0)
		{
			UnityEngine.Object result = null;
			bool called = false;
			AssetManager.GetGameObject(logicPath, holdTime, (UnityEngine.Object obj) => { result = obj; called = true; });
			Assert.True(Engine.RunUntil(() => called, 200));
			return result;
		}

		[Fact]
		public void GetGameObject_LoadsDeviceAndApkBundles()
		{
			GameObject go = Load("Prefabs/UI/TBag/Main.prefab") as GameObject;
			Assert.Equal("Main", go.name);
			Assert.True(AssetManager.PoolHasAssetByLogicPath("Prefabs/UI/TBag/Main.prefab"));
			Assert.True(AssetManager.PoolHasAssetByPhysicalPath("t$atlas.folder"));
		}

		[Fact]
		public void TwoRecordLoadsAtOnce_BothCallBack()
		{
			int done = 0;
			// The fixture has already loaded the record, yet two back-to-back requests must each
			// still get their own callback, so done reaches 2.
			AssetManager.GetAssetRecord("_resources.asset", () => done++);
			AssetManager.GetAssetRecord("_resources.asset", () => done++);
			Assert.True(Engine.RunUntil(() => done == 2, 100));
		}

		[Fact]
		public void GetObject_UnknownPath_CallsBackNullAtOnce()
		{
			bool called = false;
			// Starts non-null, so a null afterwards proves the callback assigned it; no frame is
			// pumped, so it must run before GetObject returns.
			UnityEngine.Object result = new UnityEngine.Object();
			AssetManager.GetObject("No/Such.prefab", 0, (UnityEngine.Object obj) => { result = obj; called = true; });
			Assert.True(called);
			Assert.Null(result);
		}

		[Fact]
		public void GetAsset_ThenSubObjectsByLogicPath()
		{
			string loaded = null;
			AssetManager.GetAsset("Textures/UI/TAtlas", 0, (string path) => loaded = path);
			Assert.True(Engine.RunUntil(() => loaded != null, 200));
			Assert.Equal("Textures/UI/TAtlas", loaded);
			// Sub-objects are found by name inside the atlas that GetAsset loaded; t_icon must
			// give the Sprite, not the Texture2D of the same name.
			Assert.IsType<Sprite>(AssetManager.GetSubObject("Textures/UI/TAtlas", "t_icon"));
		}

		[Fact]
		public void ReferenceCounts_ByLogicAndPhysicalPath_AndAutoReleaser()
		{
			string logic = "T/Count.prefab";
			Load(logic);
			// As the asserts expect, the two increases and one decrease leave both bundles of the
			// path at one, and ReleaseByPhysicalPath then takes only t$count.single to zero.
			AssetManager.IncreaseReferenceCount(logic);
			AssetManager.IncreaseReferenceCount(logic);
			AssetManager.DecreaseReferenceCount(logic);
			AssetManager.ReleaseByPhysicalPath("t$count.single");
			Dictionary<string, int> counts = AssetManager.GetAssetReferenceCountDict();
			Assert.Equal(1, counts["t$countdep.single"]);
			Assert.Equal(0, counts["t$count.single"]);
			Assert.Contains("t$count.single", AssetManager.GetZeroReferenceAssetSet());

			// 不会低于0
			AssetManager.Release(logic);
			Assert.Equal(0, AssetManager.GetAssetReferenceCountDict()["t$count.single"]);

			// For the last assert to hold, Release must also have taken t$countdep.single to zero.
			// The auto-releaser then holds one reference on each bundle of the path until the
			// holder is destroyed.
			GameObject holder = new GameObject("holder");
			AssetManager.AddAssetAutoReleaser(holder, logic);
			Assert.Equal(1, AssetManager.GetAssetReferenceCountDict()["t$count.single"]);
			Assert.DoesNotContain("t$countdep.single", AssetManager.GetZeroReferenceAssetSet());
			UnityEngine.Object.Destroy(holder);
			Assert.Equal(0, AssetManager.GetAssetReferenceCountDict()["t$countdep.single"]);
		}

		[Fact]
		public void DontDestroy_KeepsOwnAndDependencyThroughUnloadUnusedAssets()
		{
			Load("T/Keep.prefab");
			Load("T/Drop.prefab");
			// Only T/Keep.prefab is marked, so the unload drops T/Drop.prefab's bundle from both
			// the pool and the asset dictionary, while Keep and its dependency stay.
			AssetManager.DontDestroy(new List<string> { "T/Keep.prefab" });
			AssetManager.UnloadUnusedAssets();
			Assert.True(AssetManager.PoolHasAssetByPhysicalPath("t$keepdep.single"));
			Assert.True(AssetManager.PoolHasAssetByPhysicalPath("t$keep.single"));
			Assert.False(AssetManager.PoolHasAssetByPhysicalPath("t$drop.single"));
			Assert.False(AssetManager.GetAssetDict().ContainsKey("t$drop.single"));
		}

		[Fact]
		public void ZeroReferenced_LeavesAfterIntervalAndHoldTime()
		{
			float start = Time.realtimeSinceStartup;
			AssetManager.ChangeDeleteAssetInterval(1);
			try
			{
				Load("T/Short.prefab", 0);
				// Short, held 0, should leave after one interval; Long, held 2, must still be
				// pooled then and leave only once two seconds have passed.
				Load("T/Long.prefab", 2);
				Assert.True(Engine.RunUntil(() => !AssetManager.PoolHasAssetByPhysicalPath("t$short.single"), 1000, 5));
				Assert.True(Time.realtimeSinceStartup - start >= 1f);
				Assert.True(AssetManager.PoolHasAssetByPhysicalPath("t$long.single"));
				Assert.True(Engine.RunUntil(() => !AssetManager.PoolHasAssetByPhysicalPath("t$long.single"), 1000, 5));
				Assert.True(Time.realtimeSinceStartup - start >= 2f);
			}
			finally
			{
				// Restores the fixture's 30 even when an assert fails, since the setting is static
				// and the other tests share it.
				AssetManager.ChangeDeleteAssetInterval(30);
			}
		}
	}
}
