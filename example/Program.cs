// The host's part of the game, which the Unity engine plays on a device: it lays out the APK and
// the device's storage, fills the Java side's answers, builds the start scene, runs frames and
// prints the screen. The commands pack and subpack are the Unity editor's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Game.Asset;
using Game.Logic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static readonly string sampleAssets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
	static readonly string defaultRoot = Path.Combine(Path.GetTempPath(), "game-client");
	static bool installing;

	public static int Main(string[] args)
	{
		if (args.Length >= 3 && args[0] == "pack")
		{
			return Pack(args[1], args[2], args.Length > 3 ? long.Parse(args[3]) : 64 * 1024);
		}
		if (args.Length == 2 && args[0] == "subpack")
		{
			return Subpack(args[1]);
		}
		if (args.Length > 2 || args.Any(a => a.StartsWith("-")))
		{
			Console.Error.WriteLine("usage: example [<apk folder> [<device folder>]] | pack <source folder> <apk folder> [bundle size] | subpack <file of logic paths>");
			return 2;
		}
		string apk = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(defaultRoot, "apk"));
		string device = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(defaultRoot, "device"));
		return Start(apk, device);
	}

	/// <summary>Starts the game on the device and runs frames until level Main has run a while.</summary>
	public static int Start(string apk, string device)
	{
		Boot(apk, device);
		if (!Engine.RunUntil(() => Application.loadedLevelName == "Main" || installing, 20000))
		{
			Console.Error.WriteLine("level Main was not reached");
			PrintScreen();
			return 1;
		}
		if (installing)
		{
			Console.WriteLine("the device installs the new APK; the game starts again after that");
			return 0;
		}
		Console.WriteLine("level " + Application.loadedLevelName);
		new GameObject("GameStart").AddComponent<GameStart>();
		Engine.RunUntil(() => false, 200);
		PrintScreen();
		return 0;
	}

	/// <summary>Lays out the APK where it has no assets yet, boots the device and builds the start scene.</summary>
	public static void Boot(string apk, string device)
	{
		if (!Directory.Exists(Path.Combine(apk, "assets")))
		{
			LayOut(sampleAssets, Path.Combine(apk, "assets"));
		}
		Directory.CreateDirectory(device);
		Engine.BootDevice(apk, device);
		installing = false;
		FillJavaSide();

		GameObject canvasContainer = new GameObject("CanvasContainer");
		canvasContainer.AddComponent<RectTransform>();
		GameObject baseCanvas = new GameObject("BaseCanvas");
		baseCanvas.AddComponent<RectTransform>();
		baseCanvas.transform.SetParent(canvasContainer.transform);
		new GameObject("UICamera").AddComponent<Camera>();
		new GameObject("EventSystem");
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.AddComponent<Camera>();
		mainCamera.AddComponent<GameEnter>();
	}

	static void FillJavaSide()
	{
		Engine.JavaMethods["GetPlatformChanleId"] = a => "sy|74";
		Engine.JavaMethods["GetKKKChanleId"] = a => "666";
		Engine.JavaMethods["GetPlatformName"] = a => "syrh|74";
		Engine.JavaMethods["GetNetworkType"] = a => "WIFI";
		Engine.JavaMethods["GetGeTuiClientid"] = a => "push-0001";
		Engine.JavaMethods["SdkCallFunc"] = a =>
		{
			Console.WriteLine("device: " + a[0]);
			installing |= JsonMapper.ToObject((string)a[0])["funname"].ToString() == "InstallApk";
			return string.Empty;
		};
	}

	/// <summary>Each active UI object with its text, slider value and sprite.</summary>
	static void PrintScreen()
	{
		Console.WriteLine("---- screen ----");
		foreach (GameObject root in Engine.Roots)
		{
			PrintObject(root, string.Empty);
		}
	}

	static void PrintObject(GameObject go, string path)
	{
		if (!go.activeSelf)
		{
			return;
		}
		path += "/" + go.name;
		Text text = go.GetComponent<Text>();
		Slider slider = go.GetComponent<Slider>();
		Image image = go.GetComponent<Image>();
		if (text != null) Console.WriteLine(path + "  text: " + text.text);
		if (slider != null) Console.WriteLine(path + "  slider: " + slider.value);
		if (image != null) Console.WriteLine(path + "  sprite: " + (image.sprite == null ? "none" : image.sprite.rect.width + "x" + image.sprite.rect.height));
		for (int i = 0; i < go.transform.childCount; i++)
		{
			PrintObject(go.transform.GetChild(i).gameObject, path);
		}
	}

	/// <summary>
	/// Builds the APK's assets from the sample folder: the files whose names the code hides go
	/// under CompressHelper's names (the subpackage list only where the folder has one), the Lua
	/// modules into lua.folder, the .map files and the version manifest GZipped.
	/// </summary>
	public static void LayOut(string source, string assets)
	{
		Directory.CreateDirectory(assets);
		foreach (string file in Directory.GetFiles(source))
		{
			WriteAsset(assets, Path.GetFileName(file), File.ReadAllBytes(file));
		}
		WriteAsset(assets, CompressHelper.GetBaseSettingJson, File.ReadAllBytes(Path.Combine(source, "named", "BaseSettingJson.json")));
		WriteAsset(assets, CompressHelper.GetResourcesAssets, File.ReadAllBytes(Path.Combine(source, "named", "ResourcesAssets.bundle")));
		string subpackList = Path.Combine(source, "named", "SubpackageList.json");
		if (File.Exists(subpackList))
		{
			WriteAsset(assets, CompressHelper.GetSubpackJson, File.ReadAllBytes(subpackList));
		}

		JsonData scripts = new JsonData();
		scripts.SetJsonType(JsonType.Array);
		foreach (string file in Directory.GetFiles(Path.Combine(source, "lua"), "*.lua"))
		{
			JsonData script = new JsonData();
			script["type"] = "UnityEngine.TextAsset";
			script["name"] = Path.GetFileNameWithoutExtension(file);
			script["text"] = File.ReadAllText(file);
			scripts.Add(script);
		}
		WriteAsset(assets, "lua.folder", Encoding.UTF8.GetBytes(scripts.ToJson()));

		MD5 md5 = MD5.Create();
		JsonData manifest = new JsonData();
		manifest.SetJsonType(JsonType.Array);
		foreach (string file in Directory.GetFiles(assets).OrderBy(f => f, StringComparer.Ordinal))
		{
			byte[] bytes = File.ReadAllBytes(file);
			JsonData entry = new JsonData();
			entry["path"] = Path.GetFileName(file);
			entry["patchVersion"] = "1";
			entry["size"] = bytes.Length.ToString();
			entry["md5"] = Convert.ToBase64String(md5.ComputeHash(bytes));
			manifest.Add(entry);
		}
		File.WriteAllBytes(Path.Combine(assets, CompressHelper.GetVersionJson), GZip(Encoding.UTF8.GetBytes(manifest.ToJson())));
	}

	/// <summary>
	/// Writes one file of the APK: a .map file GZipped, and a bundle (as IsNeedDealHead names
	/// them) as the engine writes it, CompressHelper.unityHeadBytes and then its JSON array, in
	/// place of the sample's text header.
	/// </summary>
	static void WriteAsset(string assets, string name, byte[] bytes)
	{
		if (name.EndsWith(".map"))
		{
			bytes = GZip(bytes);
		}
		else if (CompressHelper.IsNeedDealHead(name))
		{
			string text = Encoding.UTF8.GetString(bytes);
			bytes = CompressHelper.unityHeadBytes.Concat(Encoding.UTF8.GetBytes(text.Substring(text.IndexOf('[')))).ToArray();
		}
		File.WriteAllBytes(Path.Combine(assets, name), bytes);
	}

	public static byte[] GZip(byte[] bytes)
	{
		MemoryStream ms = new MemoryStream();
		using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
		{
			zip.Write(bytes, 0, bytes.Length);
		}
		return ms.ToArray();
	}

	/// <summary>
	/// The editor's packing: lays out the source folder, packs every file with
	/// CompressHelper.Compress into the APK's assets, and writes the entry config that
	/// CSPreLoadConfig reads: the index entries and the lists of bundles to preload and unpack.
	/// </summary>
	static int Pack(string source, string apk, long bundleSize)
	{
		string assets = Path.Combine(Path.GetFullPath(apk), "assets");
		Engine.BootEditor(Path.GetFullPath(source) + "/..", Path.Combine(Path.GetTempPath(), "game-client-editor"));
		string laidOut = Path.Combine(Path.GetTempPath(), "game-client-pack-" + Guid.NewGuid().ToString("N"));
		LayOut(Path.GetFullPath(source), laidOut);
		Directory.CreateDirectory(assets);
		foreach (string file in Directory.GetFiles(assets))
		{
			File.Delete(file);
		}
		StringBuilder sb = new StringBuilder();
		CompressHelper.Compress(laidOut, Directory.GetFiles(laidOut).OrderBy(f => f, StringComparer.Ordinal).ToArray(), assets + "/", bundleSize, sb);
		Directory.Delete(laidOut, true);

		string bundles = string.Join(",", Directory.GetFiles(assets).Select(f => "\"" + Path.GetFileName(f) + "\""));
		string key = CompressHelper.GetKeyStr;
		sb.Append("\"" + CompressHelper.GetMd5String("PreLoadAB" + key) + "\":[" + bundles + "],");
		sb.Append("\"" + CompressHelper.GetMd5String("LoadMustNeedAB" + key) + "\":[" + bundles + "],");
		sb.Append("\"" + CompressHelper.GetMd5String("OtherAB" + key) + "\":[]");
		File.WriteAllText(Path.Combine(assets, CompressHelper.enterStr), "{" + sb + "}");
		Console.WriteLine("packed " + Directory.GetFiles(assets).Length + " files into " + assets);
		return 0;
	}

	/// <summary>The editor's subpack include lists: each logic path goes through subpackRes, then PrintSubPack writes subpack.txt.</summary>
	static int Subpack(string file)
	{
		Engine.BootEditor(Directory.GetCurrentDirectory(), Path.Combine(Path.GetTempPath(), "game-client-editor"));
		foreach (string line in File.ReadAllLines(file))
		{
			if (line.Trim().Length > 0)
			{
				AssetManager.subpackRes(line.Trim());
			}
		}
		AssetManager.PrintSubPack();
		Console.WriteLine("wrote " + Path.Combine(Directory.GetCurrentDirectory(), "subpack.txt"));
		return 0;
	}
}
