using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
	/// <summary>The host program started as a user starts it, in its own process.</summary>
	public class ExampleTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));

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
			string output = Run(Path.GetTempPath(), root + "/apk", root + "/device");
			Assert.Contains("level Main", output);
			Assert.Contains("GameLuaStart.Start tjj md5 4acfb9baa8d8087084b6fd3b0b3f9699", output);
			Assert.Contains("loaded MainPanel", output);
			Assert.Contains("/CanvasContainer/BaseCanvas/StartPage/MSG  text: Welcome to tjj", output);
			Assert.Contains("/CanvasContainer/BaseCanvas/StartPage/LoadingBg  sprite: 64x36", output);
		}

		[Fact]
		public void PackedApk_StartsInPackedMode_AndUnpacksIntoTheDevice()
		{
			Run(Path.GetTempPath(), "pack", AppContext.BaseDirectory + "StreamingAssets", root + "/apk", "1500");
			Assert.DoesNotContain(root + "/apk/assets/normalConfigForStart", Directory.GetFiles(root + "/apk/assets"));
			Assert.True(Directory.GetFiles(root + "/apk/assets").Length > 2);

			string output = Run(Path.GetTempPath(), root + "/apk", root + "/device");
			Assert.Contains("/CanvasContainer/BaseCanvas/StartPage/MSG  text: Welcome to tjj", output);
			Assert.Equal("map 10000\n", File.ReadAllText(root + "/device/res/10000.map"));
		}

		[Fact]
		public void SubpackCommand_WritesTheIncludeLists()
		{
			Directory.CreateDirectory(root);
			File.WriteAllLines(root + "/paths.txt", new[] { "Prefabs/UI/Bag/Main.prefab", "Effect/Prefab/fire/hit.prefab" });
			Run(root, "subpack", root + "/paths.txt");
			string text = File.ReadAllText(root + "/subpack.txt");
			Assert.Contains("<include file=\"Bag/Main.prefab\"/>", text);
			Assert.Contains("<include file=\"hit.prefab\"/>", text);
		}

		public void Dispose()
		{
			if (Directory.Exists(root)) Directory.Delete(root, true);
		}
	}
}
