// Stand-in for the Unity engine's WWW download and its async operations: http:// goes through
// HttpClient and finishes later; file://, plain paths and jar:file://<apk>!/assets/x read the disk.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly Task<byte[]> task;
		string error_;
		byte[] bytes_;
		AssetBundle bundle;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://") || url.StartsWith("https://"))
			{
				task = Download(url);
				return;
			}
			string path = ToPath(url);
			if (File.Exists(path)) bytes_ = File.ReadAllBytes(path);
			else error_ = "Couldn't open file " + path;
		}

		/// <summary>The disk path of a file://, jar:file:// or plain URL, without its query.</summary>
		internal static string ToPath(string url)
		{
			int query = url.IndexOf('?');
			if (query >= 0) url = url.Substring(0, query);
			if (url.StartsWith("jar:file://"))
			{
				url = url.Substring("jar:file://".Length);
				int bang = url.IndexOf("!/");
				if (bang >= 0) url = url.Substring(0, bang) + "/" + url.Substring(bang + 2);
			}
			else if (url.StartsWith("file://"))
			{
				url = "/" + url.Substring("file://".Length).TrimStart('/');
			}
			return url;
		}

		async Task<byte[]> Download(string url)
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
				{
					if ((int)response.StatusCode >= 400)
					{
						error_ = (int)response.StatusCode + " " + response.ReasonPhrase;
						return new byte[0];
					}
					return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				error_ = e.InnerException != null ? e.InnerException.Message : e.Message;
				return new byte[0];
			}
		}

		public bool isDone { get { return task == null || task.IsCompleted; } }

		public string error
		{
			get { return isDone ? error_ : null; }
		}

		public byte[] bytes
		{
			get
			{
				if (task != null && bytes_ == null && task.IsCompleted) bytes_ = task.Result;
				return bytes_ ?? new byte[0];
			}
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(8, 8);
				t.LoadImage(bytes);
				return t;
			}
		}

		/// <summary>Made once from the bytes; null where they are no bundle.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && error == null && isDone) bundle = AssetBundle.LoadFromMemory(bytes);
				return bundle;
			}
		}

		public void Dispose()
		{
		}
	}

	public class AsyncOperation
	{
		/// <summary>
		/// Always true in this stub, so no operation ever reads as pending; in Unity it stays false
		/// until the asynchronous work finishes.
		/// </summary>
		public bool isDone { get { return true; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object[] allAssets { get; internal set; }
	}
}
