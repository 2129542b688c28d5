// Stand-in for the Unity engine's player loop: the stand-in-only class Engine lets the host boot
// the device (Android, or the editor for the editor's commands) and run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static Stopwatch clock = Stopwatch.StartNew();
		internal static string pendingLevel;

		/// <summary>The device's Java side: SdkCallFunc and the other activity methods by name.</summary>
		public static Dictionary<string, Func<object[], string>> JavaMethods = new Dictionary<string, Func<object[], string>>();

		/// <summary>
		/// Boots an Android device: the APK folder holds assets/, storage is the device's data
		/// folder. The scene stays as it is, so a test may boot another device in the same process.
		/// </summary>
		public static void BootDevice(string apkFolder, string storageFolder, int screenWidth = 1280, int screenHeight = 720)
		{
			Boot(RuntimePlatform.Android, apkFolder, "jar:file://" + apkFolder + "!/assets", storageFolder, screenWidth, screenHeight);
		}

		/// <summary>Boots the editor: streaming assets is the project's StreamingAssets folder.</summary>
		public static void BootEditor(string assetsFolder, string storageFolder)
		{
			Boot(RuntimePlatform.LinuxEditor, assetsFolder, assetsFolder + "/StreamingAssets", storageFolder, 1280, 720);
		}

		static void Boot(RuntimePlatform platform, string dataPath, string streamingAssetsPath, string persistentDataPath, int width, int height)
		{
			Application.platform = platform;
			Application.dataPath = dataPath;
			Application.streamingAssetsPath = streamingAssetsPath;
			Application.persistentDataPath = persistentDataPath;
			Application.loadedLevelName = "Start";
			Screen.width = width;
			Screen.height = height;
			PlayerPrefs.values = null;
		}

		/// <summary>The scene's root objects.</summary>
		public static GameObject[] Roots { get { return roots.ToArray(); } }

		/// <summary>One frame: Start on new behaviours, FixedUpdate, Update, then the coroutines whose wait is over.</summary>
		public static void RunFrame()
		{
			Time.frameCount++;
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour b in list)
			{
				if (!b.started && Live(b))
				{
					b.started = true;
					b.Invoke("Start");
				}
			}
			foreach (MonoBehaviour b in list) if (b.started && Live(b)) b.Invoke("FixedUpdate");
			foreach (MonoBehaviour b in list) if (b.started && Live(b)) b.Invoke("Update");
			foreach (MonoBehaviour b in list)
			{
				if (!Live(b)) continue;
				foreach (Coroutine co in b.coroutines.ToArray())
				{
					if (!co.finished && co.frame < Time.frameCount && Ready(co.waitFor)) Step(co);
				}
			}
			if (pendingLevel != null) LoadPendingLevel();
		}

		/// <summary>Runs frames until the condition holds or maxFrames have run; the wall clock moves on a little each frame.</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames, int sleepMs = 1)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				RunFrame();
				if (sleepMs > 0) System.Threading.Thread.Sleep(sleepMs);
			}
			return done();
		}

		static bool Live(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		static bool Ready(object wait)
		{
			if (wait == null) return true;
			if (wait is WWW) return ((WWW)wait).isDone;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			if (wait is Coroutine) return ((Coroutine)wait).finished;
			return true;
		}

		/// <summary>Steps one coroutine to its next yield; an exception is logged and ends that coroutine only.</summary>
		internal static void Step(Coroutine co)
		{
			co.frame = Time.frameCount;
			while (!co.finished)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.finished) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					co.stack.Push((IEnumerator)current);
					continue;
				}
				co.waitFor = current;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.finished = true;
			co.owner.coroutines.Remove(co);
		}

		static void LoadPendingLevel()
		{
			foreach (GameObject go in roots.ToArray())
			{
				if (!go.keepOnLoad) Object.Destroy(go);
			}
			Application.loadedLevelName = pendingLevel;
			pendingLevel = null;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11,
		LinuxEditor = 16,
	}

	public static class Application
	{
		public static RuntimePlatform platform { get; internal set; }
		public static string dataPath { get; internal set; }
		public static string streamingAssetsPath { get; internal set; }
		public static string persistentDataPath { get; internal set; }
		public static string version { get { return "1.0.0"; } }
		public static string bundleIdentifier { get { return "com.game.client"; } }
		public static string loadedLevelName { get; internal set; }

		/// <summary>At the end of the frame, destroys every object not kept by DontDestroyOnLoad.</summary>
		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}
	}

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }
	}

	public static class Time
	{
		public static int frameCount { get; internal set; }

		public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception);
		}
	}

	/// <summary>Reads its strings from playerprefs.json in the device storage folder.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> values;

		public static string GetString(string key)
		{
			if (values == null)
			{
				values = new Dictionary<string, string>();
				string file = Application.persistentDataPath + "/playerprefs.json";
				if (System.IO.File.Exists(file))
				{
					LitJson.JsonData data = LitJson.JsonMapper.ToObject(System.IO.File.ReadAllText(file));
					foreach (string k in data.Keys) values[k] = data[k].ToString();
				}
			}
			string value;
			return values.TryGetValue(key, out value) ? value : "";
		}
	}

	public static class Resources
	{
		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			return new AsyncOperation();
		}
	}
}
