// Stand-in for the Unity engine's UI package (UnityEngine.UI): text, image, slider and button
// components that hold their values, and the hooks the game sets so that an Image or Text can name
// its sprite, material or font by key instead of holding it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public static Func<string, Object> GetFont;

		public string text = string.Empty;
		public string fontKey;
		public Font font;
	}

	public class Image : Behaviour
	{
		public static Func<string, Object> GetMaterial;
		public static Func<string, Object> GetSprite;

		public Sprite sprite;
		public Material material;
		public string spriteKey;
		public string materialKey;
	}

	public class Slider : Behaviour
	{
		public float value;
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent
		{
			readonly List<Action> listeners = new List<Action>();

			public void AddListener(Action call)
			{
				listeners.Add(call);
			}

			public void Invoke()
			{
				foreach (Action call in listeners.ToArray()) call();
			}
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	/// <summary>Object.Instantiate hands each new object to Parse.</summary>
	public static class AssetBridge
	{
		public static Action<GameObject> Parse;
	}
}
