// Stand-in for the Unity engine's AssetBundle. The bytes are a header (the engine writes its own,
// CompressHelper.unityHeadBytes; the reader reads past any), then from the first '[' a JSON array,
// one entry per object:
// {"type": "<C# full type name>", "name": "...", ...}. GameObjects carry "components" and
// "children"; TextAsset carries "text"; Sprite and Texture2D carry "width" and "height"; any other
// type gets its other members set on its public fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using LitJson;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		Object[] objects;

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null) return null;
			string text = Encoding.UTF8.GetString(binary);
			int start = text.IndexOf('[');
			if (start < 0) return null;
			JsonData data;
			try
			{
				data = JsonMapper.ToObject(text.Substring(start));
			}
			catch (Exception)
			{
				Debug.LogError("Failed to read data for the AssetBundle.");
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			List<Object> list = new List<Object>();
			for (int i = 0; i < data.Count; i++) list.Add(MakeObject(data[i]));
			bundle.objects = list.ToArray();
			return bundle;
		}

		/// <summary>"&lt;apk&gt;!assets/x" reads &lt;apk&gt;/assets/x; a missing file gives null.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			path = WWW.ToPath(path.Replace("!assets/", "/assets/"));
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return LoadFromMemory(File.ReadAllBytes(path));
		}

		/// <summary>
		/// The bundle is read at once, so the request already holds it when returned; Unity's
		/// LoadFromFileAsync loads in the background and fills assetBundle only once the request is
		/// done.
		/// </summary>
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.assetBundle = LoadFromFile(path);
			return request;
		}

		public Object[] LoadAllAssets()
		{
			return (Object[])objects.Clone();
		}

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.allAssets = LoadAllAssets();
			return request;
		}

		public Object LoadAsset(string name)
		{
			foreach (Object obj in objects) if (obj.name == name) return obj;
			return null;
		}

		/// <summary>
		/// Unload(false) keeps the objects here and the bundle stays loadable, whereas in Unity it
		/// frees the bundle's data, after which no more assets can be loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object obj in objects) Destroy(obj);
		}

		internal static Type FindType(string fullName)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(fullName);
				if (t != null) return t;
			}
			throw new TypeLoadException("No type " + fullName + " for a bundle entry");
		}

		static Object MakeObject(JsonData entry)
		{
			string type = entry.Keys.Contains("type") ? entry["type"].ToString() : "UnityEngine.GameObject";
			string name = entry.Keys.Contains("name") ? entry["name"].ToString() : string.Empty;
			Object obj;
			switch (type)
			{
				case "UnityEngine.GameObject":
					return MakeGameObject(entry, null);
				case "UnityEngine.TextAsset":
					obj = new TextAsset { text = entry["text"].ToString() };
					break;
				case "UnityEngine.Texture2D":
					obj = new Texture2D(ToInt(entry["width"]), ToInt(entry["height"]));
					break;
				case "UnityEngine.Sprite":
					Texture2D texture = new Texture2D(ToInt(entry["width"]), ToInt(entry["height"]));
					texture.name = name;
					obj = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					break;
				default:
					obj = (Object)JsonMapper.ToObject(entry.ToJson(), FindType(type));
					break;
			}
			obj.name = name;
			return obj;
		}

		static GameObject MakeGameObject(JsonData entry, Transform parent)
		{
			bool rect = false;
			JsonData components = entry.Keys.Contains("components") ? entry["components"] : null;
			if (components != null)
			{
				for (int i = 0; i < components.Count; i++)
				{
					string t = components[i]["type"].ToString();
					if (t == "UnityEngine.RectTransform" || t.StartsWith("UnityEngine.UI.")) rect = true;
				}
			}
			GameObject go = new GameObject(entry["name"].ToString(), rect, false);
			if (entry.Keys.Contains("active")) go.activeSelf_ = (bool)entry["active"];
			if (parent != null)
			{
				go.transform.parent_ = parent;
				parent.children.Add(go.transform);
			}
			if (components != null)
			{
				for (int i = 0; i < components.Count; i++)
				{
					Type t = FindType(components[i]["type"].ToString());
					Component c = t == typeof(RectTransform) ? go.transform : CreateComponent(go, t);
					SetMembers(c, components[i]);
				}
			}
			if (entry.Keys.Contains("children"))
			{
				JsonData children = entry["children"];
				for (int i = 0; i < children.Count; i++) MakeGameObject(children[i], go.transform);
			}
			return go;
		}

		static Component CreateComponent(GameObject go, Type t)
		{
			// An asset's components are only held: its behaviours start when it is instantiated.
			Component c = (Component)Activator.CreateInstance(t, true);
			c.gameObject = go;
			go.components.Add(c);
			return c;
		}

		static void SetMembers(object target, JsonData entry)
		{
			foreach (string key in entry.Keys)
			{
				if (key == "type") continue;
				Type t = target.GetType();
				FieldInfo f = t.GetField(key);
				PropertyInfo p = f == null ? t.GetProperty(key) : null;
				Type memberType = f != null ? f.FieldType : p != null ? p.PropertyType : null;
				if (memberType == null) continue;
				object value = Convert(entry[key], memberType);
				if (f != null) f.SetValue(target, value);
				else p.SetValue(target, value);
			}
		}

		static object Convert(JsonData v, Type type)
		{
			if (type == typeof(Vector2)) return new Vector2(ToFloat(v[0]), ToFloat(v[1]));
			if (type == typeof(Vector3)) return new Vector3(ToFloat(v[0]), ToFloat(v[1]), ToFloat(v[2]));
			if (type == typeof(Color)) return new Color(ToFloat(v[0]), ToFloat(v[1]), ToFloat(v[2]), v.Count > 3 ? ToFloat(v[3]) : 1f);
			if (type == typeof(string)) return v.ToString();
			if (type == typeof(bool)) return (bool)v;
			if (type == typeof(float)) return ToFloat(v);
			if (type == typeof(int)) return ToInt(v);
			return JsonMapper.ToObject(v.ToJson(), type);
		}

		static float ToFloat(JsonData v)
		{
			return float.Parse(v.ToString(), System.Globalization.CultureInfo.InvariantCulture);
		}

		static int ToInt(JsonData v)
		{
			return int.Parse(v.ToString());
		}
	}
}
