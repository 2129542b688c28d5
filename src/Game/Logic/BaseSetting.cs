/*
 * Reads the setting JSON once into fields and takes every value as a string; a key that is absent
 * becomes an empty string.
 */
using LitJson;

namespace Game.Logic
{
	/// <summary>
	/// The base setting JSON: string values; is_debug and check_apk are "true" or "false".
	/// </summary>
	public class BaseSetting
	{
		public bool IsDebug;
		public string ApkVersion;
		public string ResVersion;
		public bool CheckApk;
		public string CheckApkPath;
		public string DownloadApkPath;
		public string CdnPath;
		public string TheOneCdnPath;

		public BaseSetting(string json)
		{
			JsonData data = JsonMapper.ToObject(json);
			// Only the exact, case-sensitive string "true" turns a flag on, so "True" or "1" read
			// as false.
			this.IsDebug = Get(data, "is_debug") == "true";
			this.ApkVersion = Get(data, "apk_version");
			this.ResVersion = Get(data, "res_version");
			this.CheckApk = Get(data, "check_apk") == "true";
			this.CheckApkPath = Get(data, "check_apk_path");
			this.DownloadApkPath = Get(data, "download_apk_path");
			this.CdnPath = Get(data, "cdn_path");
			this.TheOneCdnPath = Get(data, "theone_cdn_path");
		}

		private static string Get(JsonData data, string key)
		{
			return data.Keys.Contains(key) ? data[key].ToString() : string.Empty;
		}
	}
}
