using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Game.Asset;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The sample game started in this process by the host's own Program.Start, on an APK whose
	/// cdn_path points at a local HTTP server.
	/// </summary>
	public class StartedGame : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
		public readonly Cdn Cdn = new Cdn();

		public string Res { get { return Root + "/device/res"; } }

		public StartedGame()
		{
			string assets = Root + "/apk/assets";
			Program.LayOut(Program.sampleAssets, assets);
			string setting = assets + "/" + CompressHelper.GetBaseSettingJson;
			File.WriteAllText(setting, File.ReadAllText(setting).Replace("http://127.0.0.1:8000", Cdn.Url));
			AssetManager.LocalAssetDict.Clear();
			Assert.Equal(0, Program.Start(Root + "/apk", Root + "/device"));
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
