/*
 * Walks a new UI object and all its children, inactive ones included. It fills each Image's sprite
 * and material and each Text's font by looking up the keys they carry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Asset
{
	/// <summary>
	/// 新实例化的UI对象：按key填入Image的sprite、material和Text的font。
	/// </summary>
	public class ComponentAssembler
	{
		public static void Parse(GameObject go)
		{
			Image[] images = go.GetComponentsInChildren<Image>(true);
			for (int i = 0; i < images.Length; i++)
			{
				Image image = images[i];
				if (!string.IsNullOrEmpty(image.spriteKey))
				{
					// The as casts leave the field null when the lookup returns nothing or an
					// object of another type.
					image.sprite = Image.GetSprite(image.spriteKey) as Sprite;
				}
				if (!string.IsNullOrEmpty(image.materialKey))
				{
					image.material = Image.GetMaterial(image.materialKey) as Material;
				}
			}
			Text[] texts = go.GetComponentsInChildren<Text>(true);
			for (int i = 0; i < texts.Length; i++)
			{
				Text text = texts[i];
				if (!string.IsNullOrEmpty(text.fontKey))
				{
					text.font = Text.GetFont(text.fontKey) as Font;
				}
			}
		}
	}
}
