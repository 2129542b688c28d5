/*
 * Runs the built example host as a separate dotnet process and checks what it prints. It covers a
 * plain start of a laid-out APK, packing a changed copy of the sample and starting the packed APK,
 * and the subpack command. Each test gets its own StartedGame, laid out but not started in this
 * process, whose folders and local servers the child runs use. Dispose removes them after the
 * test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>The host program started as a user starts it, in its own process, on an APK whose CDN and server are the test's own.</summary>
	public class ExampleTests : IDisposable
	{
		/// <summary>
		/// A field initializer, so xUnit builds a new game with its own folders and ports for each
		/// test; the source constructor lays out the APK without starting it here.
		/// </summary>
		readonly StartedGame game = new StartedGame(Program.sampleAssets);

		static string Run(string workDir, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = workDir };
			info.ArgumentList.Add(AppContext.BaseDirectory + "example.dll");
			foreach (string a in args) info.ArgumentList.Add(a);
			using (Process p = Process.Start(info))
			{
				// All output is read before waiting, so a child that fills the pipe cannot block;
				// a non-zero exit fails the test with the output as its message.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.True(p.ExitCode == 0, output);
				return output;
			}
		}

		[Fact]
		public void Start_GoesThroughTheChainToMain_AndShowsTheLoadingPage()
		{
			string output = Run(Path.GetTempPath(), game.Apk, game.Device);
			Assert.Contains("level Main", output);
			Assert.Contains("GameLuaStart.Start tjj md5 4acfb9baa8d8087084b6fd3b0b3f9699", output);
			Assert.Contains("loaded MainPanel", output);
			Assert.Contains("/CanvasContainer/BaseCanvas/StartPage/MSG  text: Welcome to tjj", output);
			Assert.Contains("/CanvasContainer/BaseCanvas/StartPage/LoadingBg  sprite: 64x36", output);
		}

		[Fact]
		public void PackedApk_UnpacksTheSameBytesAsThePlainApk_AndPassesTheMd5Check()
		{
			string source = game.CopySample();
			game.PointAtOwnServers(source, "named/BaseSettingJson.json");
			File.AppendAllText(source + "/lua/main.lua", "\nlocal start = GameLuaStart.Start\n"
				+ "function GameLuaStart:Start() start(self) ctx:DoCheckAssetMd5(function(r) print('md5 check ' .. r) end) end\n");
			// A bundle named as a platform keeps its engine header too.
			File.WriteAllText(source + "/android", "UnityFS [{\"type\": \"UnityEngine.TextAsset\", \"name\": \"android\", \"text\": \"x\"}]");
			Run(Path.GetTempPath(), "pack", source, game.Root + "/packed", "1500");
			// Packing stores the launch config under another name, so the plain name must not
			// appear among the packed assets.
			Assert.DoesNotContain(game.Root + "/packed/assets/normalConfigForStart", Directory.GetFiles(game.Root + "/packed/assets"));

			Assert.Contains("md5 check success", Run(Path.GetTempPath(), game.Root + "/packed", game.Device));
			Program.LayOut(source, game.Root + "/plain");
			foreach (string file in Directory.GetFiles(game.Root + "/plain"))
			{
				string name = Path.GetFileName(file);
				// Each laid-out file must match, byte for byte, what the packed run unpacked into
				// the device res folder; for .map files the expected bytes are the source's own.
				Assert.Equal(File.ReadAllBytes(name.EndsWith(".map") ? source + "/" + name : file), File.ReadAllBytes(game.Res + "/" + name));
			}
		}

		[Fact]
		public void PackedApk_StartsWithAnEmptyOrAFailingPreloadList_AndABundleLeftOutOfThePackLoadsAsNull()
		{
			string source = game.CopySample();
			game.PointAtOwnServers(source, "named/BaseSettingJson.json");
			File.Delete(source + "/prefabs$ui$main$mainpanel.prefab.single");
			Run(Path.GetTempPath(), "pack", source, game.Root + "/packed", "1500");
			string config = game.Root + "/packed/assets/" + CompressHelper.enterStr;
			// Group 1 is the preload list's md5-named key with its opening bracket, followed by
			// the entries up to the closing bracket. Replacing with $1 empties the list; the
			// second edit puts in one name that no bundle has.
			string preload = "(\"" + CompressHelper.GetMd5String("PreLoadAB" + CompressHelper.GetKeyStr) + "\":\\[)[^\\]]*";

			StartedGame.Edit(config, s => Regex.Replace(s, preload, "$1"));
			string output = Run(Path.GetTempPath(), game.Root + "/packed", game.Device);
			Assert.Contains("level Main", output);
			Assert.Contains("loaded nothing", output);

			StartedGame.Edit(config, s => Regex.Replace(s, preload, "$1\"missing.ab\""));
			// A new device folder, so this start does not reuse what the first packed run left
			// behind.
			Assert.Contains("level Main", Run(Path.GetTempPath(), game.Root + "/packed", game.Root + "/device2"));
		}

		[Fact]
		public void Pack_MoreBundlesThanNameWords_NamesEveryBundle()
		{
			string source = game.CopySample();
			for (int i = 0; i < 400; i++) File.WriteAllText(source + "/f" + i + ".txt", "f" + i);
			// Names take one to three words at random; each pack runs out of words at its own count.
			for (int k = 0; k < 4; k++)
			{
				// Each pack goes to its own folder; the test passes when all four runs exit with
				// code 0.
				Run(Path.GetTempPath(), "pack", source, game.Root + "/packed" + k, "1");
			}
		}

		[Fact]
		public void SubpackCommand_WritesTheIncludeLists()
		{
			File.WriteAllLines(game.Root + "/paths.txt", new[] { "Prefabs/UI/Bag/Main.prefab", "Effect/Prefab/fire/hit.prefab" });
			Run(game.Root, "subpack", game.Root + "/paths.txt");
			string text = File.ReadAllText(game.Root + "/subpack.txt");
			// The include paths are cut-down logic paths: Prefabs/UI/Bag/Main.prefab gives
			// Bag/Main.prefab, and the effect path gives only hit.prefab.
			Assert.Contains("<include file=\"Bag/Main.prefab\"/>", text);
			Assert.Contains("<include file=\"hit.prefab\"/>", text);
		}

		public void Dispose()
		{
			game.Dispose();
		}
	}
}
