using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Game.Asset;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A game on an APK and device folder of its own, its cdn_path on a local HTTP server and its
	/// server port on a listener of its own, started in this process by the host's own Program.
	/// </summary>
	public class StartedGame : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
		public readonly Cdn Cdn = new Cdn();
		readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

		public string Apk { get { return Root + "/apk"; } }
		public string Device { get { return Root + "/device"; } }
		public string Assets { get { return Root + "/apk/assets"; } }
		public string Res { get { return Root + "/device/res"; } }

		/// <summary>The sample, started, with a hot-swap script and a local channel id of the test's own.</summary>
		public StartedGame() : this(Program.sampleAssets)
		{
			Cdn.Files["/android/hotswap.lua"] = Encoding.UTF8.GetBytes("hotswapped = GameLuaStart ~= nil");
			Edit(Assets + "/normalConfigForStart", s => s.Insert(s.IndexOf('[') + 1, "{\"LocalPlatformChannleId\": \"qa-local-7\"},"));
			Assert.Equal(0, Start());
		}

		/// <summary>The APK laid out from source, not started yet.</summary>
		internal StartedGame(string source)
		{
			server.Start();
			Program.LayOut(source, Assets);
			PointAtOwnServers(Assets, CompressHelper.GetBaseSettingJson);
		}

		/// <summary>The base setting's cdn_path and the launch config's server port point at this game's servers.</summary>
		public void PointAtOwnServers(string folder, string baseSetting)
		{
			Edit(folder + "/" + baseSetting, s => s.Replace("http://127.0.0.1:8000", Cdn.Url));
			Edit(folder + "/normalConfigForStart", s => s.Replace("\"9100\"", "\"" + ((IPEndPoint)server.LocalEndpoint).Port + "\""));
		}

		/// <summary>A copy of the sample source folder, to change before it is laid out.</summary>
		public string CopySample()
		{
			foreach (string file in Directory.GetFiles(Program.sampleAssets, "*", SearchOption.AllDirectories))
			{
				string to = Root + "/src" + file.Substring(Program.sampleAssets.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			return Root + "/src";
		}

		public static void Edit(string file, Func<string, string> change)
		{
			File.WriteAllText(file, change(File.ReadAllText(file)));
		}

		/// <summary>Starts the game as the host does, on a scene cleared of an earlier start's objects.</summary>
		public int Start()
		{
			ClearScene();
			return Program.Start(Apk, Device);
		}

		/// <summary>Clears an earlier start's scene (the asset loader lives as long as the process), the local index and the unreferenced pooled assets.</summary>
		public void ClearScene()
		{
			foreach (GameObject go in Engine.Roots)
			{
				if (go.name != "AssetLoaderProxy") UnityEngine.Object.Destroy(go);
			}
			AssetManager.LocalAssetDict.Clear();
			AssetManager.UnloadUnusedAssets();
		}

		/// <summary>The text that the current start's loading page shows in name, such as "MSG"; empty while hidden.</summary>
		public static string PageText(string name)
		{
			UnityEngine.UI.Text text = Game.Logic.GameContext.GetInstance().BaseCanvas.transform.Find("StartPage/" + name).GetComponent<UnityEngine.UI.Text>();
			return text.gameObject.activeInHierarchy ? text.text : string.Empty;
		}

		/// <summary>Runs frames until get gives a value; fails after the frames run out.</summary>
		public static T Wait<T>(Func<T> get, int frames = 3000) where T : class
		{
			Assert.True(Engine.RunUntil(() => get() != null, frames, 2), "timed out");
			return get();
		}

		public void Dispose()
		{
			Cdn.Dispose();
			server.Stop();
			Directory.Delete(Root, true);
		}
	}

	/// <summary>Serves Files on a free local port, 404 for the rest, and records each request path.</summary>
	public class Cdn : IDisposable
	{
		public readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> Files = new System.Collections.Concurrent.ConcurrentDictionary<string, byte[]>();
		public readonly List<string> Requests = new List<string>();
		public readonly string Url;
		readonly HttpListener listener = new HttpListener();

		public Cdn()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Count(string path)
		{
			lock (Requests) return Requests.FindAll(r => r == path).Count;
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try
				{
					c = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
				byte[] body;
				lock (Requests) Requests.Add(path);
				if (Files.TryGetValue(path, out body)) c.Response.OutputStream.Write(body, 0, body.Length);
				else c.Response.StatusCode = 404;
				c.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
