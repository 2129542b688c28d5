/*
 * Builds the alert in code under the canvas held by GameContext: a message and two buttons, each a
 * Text with a Button on the same object. Show closes any earlier panel first, so one window object
 * shows at most one panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Logic
{
	/// <summary>
	/// The alert: a panel under BaseCanvas with the text and two buttons, made in code. Either
	/// button closes it.
	/// </summary>
	public class CSAlertWindow
	{
		private GameObject panel;

		public void Show(string text, Action retry, Action cancel)
		{
			Close();
			panel = new GameObject("AlertWindow");
			panel.AddComponent<RectTransform>();
			panel.transform.SetParent(GameContext.GetInstance().BaseCanvas.transform, false);
			AddText(panel, "Text", text);
			AddButton("RetryButton", "重试", retry);
			AddButton("CancelButton", "取消", cancel);
		}

		public void Close()
		{
			if (panel != null)
			{
				UnityEngine.Object.Destroy(panel);
				panel = null;
			}
		}

		private void AddButton(string name, string label, Action action)
		{
			GameObject go = AddText(panel, name, label).gameObject;
			// Close runs before the action, so an action that shows a new alert keeps that alert
			// instead of having it destroyed.
			go.AddComponent<Button>().onClick.AddListener(() =>
			{
				Close();
				action();
			});
		}

		private static Text AddText(GameObject parent, string name, string text)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(parent.transform, false);
			Text t = go.AddComponent<Text>();
			t.text = text;
			return t;
		}
	}
}
