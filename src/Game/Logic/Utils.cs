using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace Game.Logic
{
	public class Utils
	{
		/// <summary>
		/// The platform's folder name: "android", "ios", "mac" or "pc".
		/// </summary>
		public static string GetPlatform()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "android";
				case RuntimePlatform.IPhonePlayer:
					return "ios";
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					return "mac";
				default:
					return "pc";
			}
		}

		/// <summary>
		/// GZip, as the version manifest and the .map files are stored.
		/// </summary>
		public static byte[] Decompress(byte[] bytes)
		{
			using (GZipStream zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
			{
				using (MemoryStream ms = new MemoryStream())
				{
					zip.CopyTo(ms);
					return ms.ToArray();
				}
			}
		}

		/// <summary>
		/// A copy of the prefab, named name, under the parent object.
		/// </summary>
		public static GameObject Instantiate(string name, GameObject prefab, GameObject parent)
		{
			GameObject go = Object.Instantiate(prefab);
			go.name = name;
			go.transform.SetParent(parent.transform, false);
			return go;
		}
	}
}
