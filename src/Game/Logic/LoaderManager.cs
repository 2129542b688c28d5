using System;
using System.Collections;
using UnityEngine;

namespace Game.Logic
{
	/// <summary>
	/// Loads root + "/" + path with WWW on a coroutine and keeps it in task.www. In packed mode a
	/// file that isn't there comes out of the packed archives through the task's bytes callback.
	/// </summary>
	public class LoaderManager : MonoBehaviour
	{
		private System.Random random = new System.Random();

		public void LoadFile(LoadTask task)
		{
			StartCoroutine(DoLoad(task));
		}

		public void LoadFromStreaming(LoadTask task)
		{
			StartCoroutine(DoLoad(task));
		}

		private IEnumerator DoLoad(LoadTask task)
		{
			string url = task.root + "/" + task.path;
			if (task.useRandom)
			{
				url += "?" + random.Next();
			}
			task.www = new WWW(url);
			yield return task.www;

			if (task.www.error == null)
			{
				task.CompletedCallback(task);
			}
			else if (CSPreLoadConfig.isCompressAssets && task.GetLoadTaskWithBytesFromABCallback != null)
			{
				GameContext.GetInstance().PreLoadConfig.LoadFileInCompressAB(task);
			}
			else if (task.FailureCallback != null)
			{
				task.FailureCallback(task);
			}
			else
			{
				Log.Error("文件加载失败:" + url + " " + task.www.error);
			}
		}

		public void InvokeNextFrame(Action action)
		{
			InvokeNextNFrame(action, 1);
		}

		public void InvokeNextNFrame(Action action, int count)
		{
			StartCoroutine(DoInvoke(action, count));
		}

		private IEnumerator DoInvoke(Action action, int count)
		{
			for (int i = 0; i < count; i++)
			{
				yield return null;
			}
			action();
		}
	}
}
