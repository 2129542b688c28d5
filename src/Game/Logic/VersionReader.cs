/*
 * Loads the version list, possibly compressed, and parses it into VersionAsset entries. The
 * entries go either into a list or into a dictionary keyed by path. The constructor picks the
 * target and parses at once. The bytes come from the caller, the file on disk, the compressed
 * asset bundle, or the last bytes any reader used, in that order. Any bytes found are cached on
 * GameContext for later readers.
 */
using LitJson;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Game.Logic
{
	public class VersionReader
	{
		public Dictionary<string, VersionAsset> dict = new Dictionary<string, VersionAsset>();

		public List<VersionAsset> list = new List<VersionAsset>();

		private string file;

		private bool useList;

		/// <summary>
		/// useList is fixed here; it decides whether DoParse fills list or dict.
		/// </summary>
		public VersionReader(bool useList, string file, byte[] bytes = null)
		{
			this.file = file;
			this.useList = useList;
			this.Parse(bytes);
		}

		public void Parse(byte[] bytes = null)
		{
			// The cascade fills bytes only while still null: passed bytes win over the file, and
			// the file wins over the bundle.
			if (bytes == null && File.Exists(this.file))
			{
				bytes = File.ReadAllBytes(this.file);
			}
			if (bytes == null && CSPreLoadConfig.isCompressAssets)
			{
				bytes = GameContext.GetInstance().PreLoadConfig.GetBytesFromCompressAB(CompressHelper.GetVersionJson);
			}
			// When no source yielded bytes, the bytes cached by an earlier Parse are reused.
			// Otherwise the new bytes replace that cache.
			if (bytes == null)
			{
				bytes = GameContext.lastVersionByte;
			}
			else
			{
				GameContext.lastVersionByte = bytes;
			}
			this.DoParse(bytes);
		}

		private void DoParse(byte[] bytes)
		{
			// The JSON is treated as an array; each element must have path, patchVersion, size and
			// md5 keys.
			bytes = Utils.Decompress(bytes);
			string json = Encoding.UTF8.GetString(bytes);
			JsonData jsonData = JsonMapper.ToObject(json);
			int count = jsonData.Count;
			string path = string.Empty;
			string patchVersion = string.Empty;
			string size = string.Empty;
			string md5 = string.Empty;
			// Entries are appended without clearing list or dict, so a second Parse call adds to
			// the earlier results.
			for (int i = 0; i < count; i++)
			{
				JsonData entry = jsonData[i];
				path = entry["path"].ToString();
				patchVersion = entry["patchVersion"].ToString();
				size = entry["size"].ToString();
				md5 = entry["md5"].ToString();
				if (this.useList)
				{
					this.list.Add(new VersionAsset(path, patchVersion, size, md5));
				}
				else
				{
					// Dictionary.Add throws on a repeated path, so duplicate paths in the JSON
					// abort parsing in dict mode.
					this.dict.Add(path, new VersionAsset(path, patchVersion, size, md5));
				}
			}
		}
	}
}
