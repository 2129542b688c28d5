/*
 * Describes one asset load request: where to load from, what to load, the WWW in progress and the
 * callbacks for success, failure and loaded data. CreateTaskCalRoot builds a task whose root is
 * worked out from local resources and the platform.
 */
using Game.Asset;
using System;
using System.IO;
using UnityEngine;

public class LoadTask
{
	public bool isLocalFile;

	public string root;

	public string path;

	public LoadTask targetLoadTask;

	public LoadAsset targetLoadAsset;

	public string customStr;

	public WWW www;

	public Action<LoadTask> CompletedCallback;

	public Action<LoadTask> FailureCallback;

	public bool useRandom;

	public Action<UnityEngine.Object> DataGetedCallBack;

	public Action<LoadTask> GetLoadTaskWithBytesFromABCallback;

	public Action<LoadAsset> GetBytesFromABCallback;

	public byte[] bytesFromAB;

	public int width;

	public int height;

	public Action<Texture> textureGetedCallBack;

	/// <summary>
	/// root is left null; the caller is expected to set it, or use the other overloads.
	/// </summary>
	public LoadTask(string path, Action<LoadTask> CompletedCallback, Action<LoadTask> FailureCallback = null)
	{
		this.path = path;
		this.CompletedCallback = CompletedCallback;
		this.FailureCallback = FailureCallback;
	}

	public LoadTask(string root, string path, Action<LoadTask> CompletedCallback, Action<LoadTask> FailureCallback = null)
	{
		this.root = root;
		this.path = path;
		this.CompletedCallback = CompletedCallback;
		this.FailureCallback = FailureCallback;
	}

	public static LoadTask CreateTaskCalRoot(string path, Action<LoadTask> CompletedCallback, Action<LoadTask> FailureCallback = null)
    {
        LoadTask loadTask = new LoadTask(null, path, CompletedCallback, FailureCallback);

        Game.Logic.GameContext gameContext = Game.Logic.GameContext.GetInstance();

        string localPath = null;

        if (File.Exists(gameContext.LocalResPath + "/" + path))
        {
            localPath = "file:///" + gameContext.LocalResPath;
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                localPath = "file:///" + Application.streamingAssetsPath;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                localPath = Application.streamingAssetsPath;
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                localPath = "file:///" + Application.streamingAssetsPath;
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                localPath = "file:///" + Application.streamingAssetsPath;
                // In the macOS editor the editor resource folder overrides streaming assets when
                // gameContext.Editor is set.
                if (gameContext.Editor)
                    localPath = "file:///" + gameContext.EditorResPath;
            }
            else
            {
                if (gameContext.Editor)
                    localPath = "file:///" + gameContext.EditorResPath;
                else
                    localPath = Application.streamingAssetsPath;
            }
            // Name remapping happens only for the fallback folders. Files found in LocalResPath
            // keep their given name.
            loadTask.path = ToLocalPath(loadTask.path);
        }

        loadTask.root = localPath;

        return loadTask;
    }

    /// <summary>
    /// Returns the mapped name from CSPreLoadConfig when one exists, otherwise path unchanged.
    /// </summary>
    public static string ToLocalPath(string path)
    {
        if (Game.Logic.CSPreLoadConfig.dictOriginNameToTargetName.ContainsKey(path))
        {
            return Game.Logic.CSPreLoadConfig.dictOriginNameToTargetName[path];
        }
        return path;
    }

}
