using System;
using System.Collections.Generic;

namespace Game.Asset
{
	public class LoadingEntryManager
	{
		public static void LoadEntry(string[] physicalPaths, Action<UnityEngine.Object> callback) { throw new NotImplementedException(); }
		public static void LoadEntry(List<string[]> physicalPathsList, Action<List<UnityEngine.Object>> callback) { throw new NotImplementedException(); }
		public static void PollLoadingEntry() { throw new NotImplementedException(); }
	}
}
