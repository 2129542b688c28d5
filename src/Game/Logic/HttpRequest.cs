using System.Collections;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Downloads info.path, trying up to info.tryCount times. After the last failure an alert with
	/// info.alertTxt offers retry (start over) or cancel (failCallback); without alert text
	/// failCallback gets the error at once.
	/// </summary>
	public class HttpRequest
	{
		private RequestInfo info;

		public HttpRequest(RequestInfo info)
		{
			this.info = info;
		}

		public void Download()
		{
			GameContext.GetInstance().LoaderManager.StartCoroutine(DoDownload());
		}

		private IEnumerator DoDownload()
		{
			string error = null;
			for (int i = 0; i < info.tryCount || i == 0; i++)
			{
				string url = info.path;
				if (info.useRandom)
				{
					url += (url.Contains("?") ? "&" : "?") + "random=" + new System.Random().Next();
				}
				WWW www = new WWW(url);
				yield return www;
				if (www.error == null)
				{
					info.succeCallback(www, info.args);
					yield break;
				}
				error = www.error;
				www.Dispose();
			}
			if (!string.IsNullOrEmpty(info.alertTxt))
			{
				GameContext.GetInstance().AlertWindow.Show(info.alertTxt, Download, () => Fail(error));
			}
			else
			{
				Fail(error);
			}
		}

		private void Fail(string error)
		{
			if (info.failCallback != null)
			{
				info.failCallback(error);
			}
		}
	}
}
