using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
	/// <summary>The host program started as a user starts it, in its own process, on an APK whose CDN and server are the test's own.</summary>
	public class ExampleTests : IDisposable
	{
		readonly StartedGame game = new StartedGame(Program.sampleAssets);

		static string Run(string workDir, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = workDir };
			info.ArgumentList.Add(AppContext.BaseDirectory + "example.dll");
			foreach (string a in args) info.ArgumentList.Add(a);
			using (Process p = Process.Start(info))
			{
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
			Run(Path.GetTempPath(), "pack", source, game.Root + "/packed", "1500");
			Assert.DoesNotContain(game.Root + "/packed/assets/normalConfigForStart", Directory.GetFiles(game.Root + "/packed/assets"));

			Assert.Contains("md5 check success", Run(Path.GetTempPath(), game.Root + "/packed", game.Device));
			Program.LayOut(source, game.Root + "/plain");
			foreach (string file in Directory.GetFiles(game.Root + "/plain"))
			{
				string name = Path.GetFileName(file);
				Assert.Equal(File.ReadAllBytes(name.EndsWith(".map") ? source + "/" + name : file), File.ReadAllBytes(game.Res + "/" + name));
			}
		}

		[Fact]
		public void SubpackCommand_WritesTheIncludeLists()
		{
			File.WriteAllLines(game.Root + "/paths.txt", new[] { "Prefabs/UI/Bag/Main.prefab", "Effect/Prefab/fire/hit.prefab" });
			Run(game.Root, "subpack", game.Root + "/paths.txt");
			string text = File.ReadAllText(game.Root + "/subpack.txt");
			Assert.Contains("<include file=\"Bag/Main.prefab\"/>", text);
			Assert.Contains("<include file=\"hit.prefab\"/>", text);
		}

		public void Dispose()
		{
			game.Dispose();
		}
	}
}
