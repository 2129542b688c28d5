using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Game.Asset;
using LitJson;

namespace Game.Logic
{
	/// <summary>
	/// The subpackage: bundles left out of the APK, fetched from SubpackPath/subpackVersion on first
	/// use and then kept in LocalResPath. No list means no subpackage.
	/// </summary>
	public class CSSubpackageManager
	{
		private static CSSubpackageManager instance = null;

		public static CSSubpackageManager GetInstance()
		{
			if (instance == null)
			{
				instance = new CSSubpackageManager();
			}
			return instance;
		}

		public bool IsSubpackage;
		public string subpackVersion;
		private HashSet<string> files = new HashSet<string>();
		private Action done;

		/// <summary>
		/// The list is read from LocalResPath if it is there, else from the APK.
		/// </summary>
		public void Init(Action done)
		{
			this.done = done;
			LoadTask task = LoadTask.CreateTaskCalRoot(CompressHelper.GetSubpackJson, OnLoaded, OnFailed);
			task.GetLoadTaskWithBytesFromABCallback = OnBytesFromAB;
			GameContext.GetInstance().LoaderManager.LoadFromStreaming(task);
		}

		private void OnLoaded(LoadTask task)
		{
			string text = task.www.text;
			task.www.Dispose();
			Parse(text);
		}

		private void OnFailed(LoadTask task)
		{
			task.www.Dispose();
			Parse(null);
		}

		private void OnBytesFromAB(LoadTask task)
		{
			Parse(task.bytesFromAB == null ? null : Encoding.UTF8.GetString(task.bytesFromAB));
		}

		private void Parse(string text)
		{
			files.Clear();
			IsSubpackage = text != null;
			if (IsSubpackage)
			{
				JsonData data = JsonMapper.ToObject(text);
				subpackVersion = data["version"].ToString();
				JsonData list = data["files"];
				for (int i = 0; i < list.Count; i++)
				{
					files.Add(list[i].ToString());
				}
			}
			done();
		}

		/// <summary>
		/// Listed in the subpackage and not yet in LocalResPath.
		/// </summary>
		public bool HaveSubpackagePhysicalFile(string physicalPath)
		{
			return files.Contains(physicalPath) && !AssetManager.LocalAssetDict.ContainsKey(physicalPath);
		}

		/// <summary>
		/// Keeps a bundle fetched from the subpackage path, so its next load is local.
		/// </summary>
		public void AddResToWrite(string physicalPath, byte[] bytes)
		{
			File.WriteAllBytes(GameContext.GetInstance().LocalResPath + "/" + physicalPath, bytes);
			AssetManager.AddLocalAsset(physicalPath);
		}
	}
}
