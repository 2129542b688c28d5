/*
 * Loads asset bundles through one shared MonoBehaviour that lives on a persistent GameObject and
 * runs its own coroutines. Load calls skip paths that are already pooled, queued or loading, queue
 * the rest and register the callbacks with LoadingEntryManager. Six DaemonLoad loops each take at
 * most one request per pass, pick a source and hand the extracted objects to AssetPool. A path
 * moves from _toLoadSet to _loadingSet when it is dequeued, and it is removed from _loadingSet
 * when its load ends. Two further loops poll waiting entries every frame and delete unreferenced
 * assets every ten frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Game.Logic;

namespace Game.Asset
{
	class AssetLoader : MonoBehaviour
	{
		/// <summary>
		/// Number of DaemonLoad coroutines that Initialize starts, each working through the shared
		/// queue one request at a time.
		/// </summary>
		public const int LOADING_COUNT = 6;

		public const string POSTFIX_FOLDER = ".folder";
		public const string POSTFIX_SELECTION = ".selection";
		public const string POSTFIX_SINGLE = ".single";
		public const string POSTFIX_SINGLE_FBX = ".fbx.single";

		/// <summary>
		/// The shader bundle is the only bundle parsed by ParseShaderBundleByObjs with its
		/// AssetBundle, and every load path skips Unload for it, so it stays loaded.
		/// </summary>
		public const string SHADER_BUNDLE_PHYSICAL_PATH = "shaders.folder";

		// 添加数据文件加载路径前缀
		public const string LOADPATH_PREFIX = "file:///";

		private static AssetLoader _instance;

		/// <summary>
		/// Pending requests, filled by EnqueuePhysicalPathList and drained by DaemonLoad.
		/// </summary>
		private SegmentQueue<LoadAsset> _toLoadQueue;
		/// <summary>
		/// Mirrors the paths held in _toLoadQueue, so a path is not queued twice.
		/// </summary>
		private HashSet<string> _toLoadSet;
		/// <summary>
		/// Paths that have been dequeued and whose load has not ended yet; this set is also checked
		/// before a path is queued.
		/// </summary>
		private HashSet<string> _loadingSet;

		/// <summary>
		/// Frame counter for DaemonDeleteAsset.
		/// </summary>
		private int _interval = 0;

		private static GameContext ctx;

        /// <summary>
        /// Instances come only from AddComponent in GetInstance.
        /// </summary>
        private AssetLoader() {}

		public static int DELETE_ASSET_INTERVAL = 30;

		/// <summary>
		/// Retry count per path for loads from the compressed package, read and raised by
		/// GetBytesFromABCallback.
		/// </summary>
		Dictionary<string, int> tryLoadABTimesDic = new Dictionary<string, int>();

		/// <summary>
		/// The first call creates the GameObject, adds the component and runs Initialize. Later
		/// calls return the same instance, and every call refreshes ctx.
		/// </summary>
		public static AssetLoader GetInstance()
		{
            if (_instance == null)
            {
                GameObject loaderProxy = new GameObject("AssetLoaderProxy");

                // Keeps the loader and its running coroutines alive across scene loads.
                GameObject.DontDestroyOnLoad(loaderProxy);

                _instance = loaderProxy.AddComponent<AssetLoader>();
				_instance.Initialize();
			}

			ctx = GameContext.GetInstance();

			return _instance;
		}

		/// <summary>
		/// Must run before any Load call, because it creates the queue and the sets; GetInstance
		/// runs it right after AddComponent.
		/// </summary>
		private void Initialize()
		{
			_toLoadQueue = new SegmentQueue<LoadAsset>();
			_toLoadSet = new HashSet<string>();
			_loadingSet = new HashSet<string>();

			for (int i = 0; i < LOADING_COUNT; i++)
			{				
				StartCoroutine(this.DaemonLoad());
			}
			StartCoroutine(this.DaemonHandleAssetLoaded());
			StartCoroutine(this.DaemonDeleteAsset());
		}

		// 加载资源记录
        public void LoadAssetRecord(string physicalPath, Action<AssetRecordScriptableObject> callback)
		{
            StartCoroutine(DoLoadAssetRecord(physicalPath, callback));
        }

        private IEnumerator DoLoadAssetRecord(string physicalPath, Action<AssetRecordScriptableObject> callback)
        {
            WWW www = null;

            string path = this.GetAssetUrl(physicalPath);

			www = new WWW(path);
            yield return www;

            if (www.error == null)
            {
                // The main object is taken before Unload(false), which frees the bundle data but
                // keeps the objects already loaded from it.
                AssetRecordScriptableObject assetRecord = AssetPool.GetMainObject(www.assetBundle) as AssetRecordScriptableObject;
                www.assetBundle.Unload(false);
                callback(assetRecord);
            }
            else
            {
                // On error the callback is not invoked at all.
                Debug.LogError("[ERROR]加载资源记录文件出错： " + www.error + "\r\n[/ERROR]");
            }

            www.Dispose();
            www = null;
        }

        #region DaemonLoad 加载协程-Start/stop

        /// <summary>
        /// Each pass takes at most one request and resolves its URL. It then follows one route: a
        /// remote WWW download with retries, the compressed package with completion through
        /// GetBytesFromABCallback, or a local file load with a patch-server fallback. The yield at
        /// the end of each pass means an idle loop costs one check per frame.
        /// </summary>
        private IEnumerator DaemonLoad()
        {
            WWW www = null;

            while (true)
            {
                if (!_toLoadQueue.IsEmpty())
                {
                    LoadAsset loadAsset = _toLoadQueue.Dequeue();
                    string physicalPath = loadAsset.physicalPath;
					int loadMode = loadAsset.loadMode;

                    // The path switches sets before any yield, so Load calls made while it loads
                    // see it as loading and do not queue it again.
                    _toLoadSet.Remove(physicalPath);
                    _loadingSet.Add(physicalPath);

					bool isRemote = false;
					//通过读白名单转换路径的逻辑
					string newPhysicalPath = GameContext.GetInstance().PreLoadConfig.getNewPhysicalPath(physicalPath);
					bool isInStreamingAssets;
					string url = this.GetAssetLoadFromFileUrl(newPhysicalPath, out isRemote, out isInStreamingAssets);

					if (isRemote)
					{
						#region 远程资源加载
						// In review (IsVerifyForCS), maps are read from the compressed package even
						// when they resolve to a remote URL; completion then comes through
						// GetBytesFromABCallback, not this coroutine.
						if (GameContext.IsVerifyForCS && CSPreLoadConfig.isCompressAssets && loadAsset.physicalPath.Contains("$maps$"))
						{
							//备注 如果是地图的话 从远程压缩包中加载的话
							GameContext.GetInstance().PreLoadConfig.LoadAssetInCompressAB(loadAsset, GetBytesFromABCallback);
						}
						else
						{
							// A plain request comes first, then up to three more with ?tmp=0,
							// ?tmp=1 and ?tmp=2 appended, which gives four attempts with distinct
							// URLs.
							bool succeeded = false;
							www = new WWW(url);
							yield return www;
							if (www.error == null && www.isDone)
							{
								AssetBundle bundle = www.assetBundle;
								if (bundle != null)
								{
									//CSAB bytes write to sandbox
									CSSubpackageManager.GetInstance().AddResToWrite(physicalPath, www.bytes);
									UnityEngine.Object[] reqObjs = null;
									// IsAAsync picks LoadAllAssetsAsync; the yield lets the other
									// coroutines run while the assets are extracted.
									if (AssetLoadMode.IsAAsync(loadMode))
									{
										AssetBundleRequest assetReq = bundle.LoadAllAssetsAsync();
										yield return assetReq;
										reqObjs = assetReq.allAssets;
									}
									else
									{
										reqObjs = bundle.LoadAllAssets();
									}

									HandleWwwContentRemoteByObjs(physicalPath, loadAsset.holdTime, reqObjs, bundle);
									reqObjs = null;
									succeeded = true;
								}
							}
							if (!succeeded)
							{
								//请求三次
								string urlTmp = null;
								// Each retry disposes the previous WWW before it creates a new
								// one.
								for (int i = 0; i < 3; i++)
								{
									if (www != null)
									{
										www.Dispose();
										www = null;
									}
									urlTmp = url + "?tmp=" + i;
									www = new WWW(urlTmp);
									yield return www;
									if (www.error == null && www.isDone)
									{
										AssetBundle bundle = www.assetBundle;
										if (bundle != null)
										{
											//CSAB bytes write to sandbox
											CSSubpackageManager.GetInstance().AddResToWrite(physicalPath, www.bytes);
											UnityEngine.Object[] reqObjs = null;
											if (AssetLoadMode.IsAAsync(loadMode))
											{
												AssetBundleRequest assetReq = bundle.LoadAllAssetsAsync();
												yield return assetReq;
												reqObjs = assetReq.allAssets;
											}
											else
											{
												reqObjs = bundle.LoadAllAssets();
											}

											HandleWwwContentRemoteByObjs(physicalPath, loadAsset.holdTime, reqObjs, bundle);
											reqObjs = null;
											succeeded = true;
											break;
										}
									}
								}
							}
							if (!succeeded)
							{
								// After every attempt fails, the path is recorded in the pool as
								// an empty asset.
								AssetPool.AddEmptyAsset(physicalPath);
								Debug.LogError("[ERROR]Asset load failed1 " + www.url + " " + www.error + " " + "\r\n[/ERROR]");
							}
							// The path leaves _loadingSet only once it is in the pool, after the
							// retries, as on the local paths.
							_loadingSet.Remove(physicalPath);
							if (www != null)
							{
								www.Dispose();
								www = null;
							}
						}
						
						#endregion
					}
					else
					{
						#region 本地资源加载
						//备注 直接判断是否是从cs压缩本地包中加载资源 这样不会走writepath中的资源
						//这样的话 只需要检查cs压缩包是否正常即可 且外部不会访问到沙盒中的资源了
						if (CSPreLoadConfig.isCompressAssets && isInStreamingAssets)
						{
							GameContext.GetInstance().PreLoadConfig.LoadAssetInCompressAB(loadAsset, GetBytesFromABCallback);
						}
						else
						{
							//如果不是从cs压缩包中加载资源的话 考虑从writepath目录中加载资源
							AssetBundle ab = null;
							bool isError = false;

							// IsFAsync picks LoadFromFileAsync; the other branch loads the file
							// synchronously within the frame.
							if (AssetLoadMode.IsFAsync(loadMode))
							{
								AssetBundleCreateRequest assetRequest = AssetBundle.LoadFromFileAsync(ConvertUrlToPath(url));

								yield return assetRequest;
								// The yield sits outside the try because C# does not allow yield
								// return inside a try block that has a catch clause.
								try
								{
									ab = assetRequest.assetBundle;
								}
								catch (Exception e)
								{
									Log.Error("AssetBundle.LoadFromFile出错了：[" + e.Message + "]" + ConvertUrlToPath(url));
									isError = true;
								}
							}
							else
							{
								try
								{
									ab = AssetBundle.LoadFromFile(ConvertUrlToPath(url));
								}
								catch (Exception e)
								{

									Log.Error("AssetBundle.LoadFromFile出错了：[" + e.Message + "]" + ConvertUrlToPath(url));
									isError = true;
								}
							}
							// A null bundle with no exception also counts as an error.
							if (ab == null)
							{
								Log.Error("AssetBundle.LoadFromFile出错了：[ab为空]" + ConvertUrlToPath(url));
								isError = true;
							}
							if (!isError)
							{
								UnityEngine.Object[] reqObjs = null;
								if (AssetLoadMode.IsAAsync(loadMode))
								{
									AssetBundleRequest assetReq = ab.LoadAllAssetsAsync();
									yield return assetReq;
									reqObjs = assetReq.allAssets;
								}
								else
								{
									reqObjs = ab.LoadAllAssets();
								}

								ParseLoadedAssetBundleByObjs(physicalPath, loadAsset.holdTime, reqObjs, ab);
								reqObjs = null;

								_loadingSet.Remove(physicalPath);
								// Unload(false) frees the bundle data but keeps the extracted
								// objects; the shader bundle stays loaded.
								if (physicalPath != SHADER_BUNDLE_PHYSICAL_PATH)
								{
									ab.Unload(false);
								}
							}
							else if (GameContext.IsVerifyForCS || GameContext.GetInstance().GetVersionAsset(physicalPath) == null)
							{
								// In review, or for a bundle that the version list does not
								// name, a failed local load ends as an empty asset.
								AssetPool.AddEmptyAsset(physicalPath);
								_loadingSet.Remove(physicalPath);
							}
							else
							{
								VersionAsset versionAsset = GameContext.GetInstance().GetVersionAsset(physicalPath);
								// For example, PatchPath P, PatchVersion 12 and path a.bundle give
								// P/12/a.bundle.
								url = GameContext.GetInstance().PatchPath + "/" + versionAsset.PatchVersion + "/" + physicalPath;
								bool succeeded = false;
								www = new WWW(url);
								yield return www;
								if (www.error == null && www.isDone && www.assetBundle != null)
								{
									UnityEngine.Object[] reqObjs = null;
									if (AssetLoadMode.IsAAsync(loadMode))
									{
										AssetBundleRequest assetReq = www.assetBundle.LoadAllAssetsAsync();
										yield return assetReq;
										reqObjs = assetReq.allAssets;
									}
									else
									{
										reqObjs = www.assetBundle.LoadAllAssets();
									}
									ParseLoadedAssetBundleByObjs(physicalPath, loadAsset.holdTime, reqObjs, www.assetBundle);
									reqObjs = null;
									if (physicalPath != SHADER_BUNDLE_PHYSICAL_PATH)
									{
										www.assetBundle.Unload(false);
									}

									// 把数据写向本地
									string targetFile = GameContext.GetInstance().LocalResPath + "/" + physicalPath;
									File.WriteAllBytes(targetFile, www.bytes);
									succeeded = true;
								}
								_loadingSet.Remove(physicalPath);
								if (!succeeded)
								{
									//从patch读取三次
									string urlTmp = null;
									// These are the same three ?tmp retries as on the remote
									// route.
									for (int i = 0; i < 3; i++)
									{
										if (www != null)
										{
											www.Dispose();
											www = null;
										}
										urlTmp = url + "?tmp=" + i;
										www = new WWW(urlTmp);
										yield return www;
										if (www.error == null && www.isDone && www.assetBundle != null)
										{
											UnityEngine.Object[] reqObjs = null;
											if (AssetLoadMode.IsAAsync(loadMode))
											{
												AssetBundleRequest assetReq = www.assetBundle.LoadAllAssetsAsync();
												yield return assetReq;
												reqObjs = assetReq.allAssets;
											}
											else
											{
												reqObjs = www.assetBundle.LoadAllAssets();
											}
											ParseLoadedAssetBundleByObjs(physicalPath, loadAsset.holdTime, reqObjs, www.assetBundle);
											reqObjs = null;
											if (physicalPath != SHADER_BUNDLE_PHYSICAL_PATH)
											{
												www.assetBundle.Unload(false);
											}
											//把数据写向本地
											string targetFile = GameContext.GetInstance().LocalResPath + "/" + physicalPath;
											File.WriteAllBytes(targetFile, www.bytes);
											succeeded = true;
											break;
										}
									}
								}
								if (!succeeded)
								{
									AssetPool.AddEmptyAsset(physicalPath);
									Debug.LogError("[ERROR]Asset load failed2 " + www.url + " " + www.error + " " + "\r\n[/ERROR]");
								}
								if (www != null)
								{
									www.Dispose();
									www = null;

								}
							}
							// This final dispose covers any branch that leaves www set.
							if (www != null)
							{
								www.Dispose();
								www = null;
							}
						}
						#endregion
					}
                
                }
                yield return null;
            }
        }
        #endregion
			
		/// <summary>
		/// 接受A包中的ab数据的回调
		/// </summary>
		/// <param name="loadAsset">Load asset.</param>
		void GetBytesFromABCallback(LoadAsset loadAsset)
		{
			if(loadAsset == null || loadAsset.bytesFromAB == null)
			{
				if(GameContext.GetInstance().IsDebug)
				{
					Debug.LogError("--LoadAssetInCompressAB-----加载失败了,重试==  loadAsset.physicalPath =="+ loadAsset.physicalPath);
				}

				if(tryLoadABTimesDic.ContainsKey(loadAsset.physicalPath))
				{
					int times = tryLoadABTimesDic[loadAsset.physicalPath];
					if(times < 3)
					{
						tryLoadABTimesDic[loadAsset.physicalPath] = times + 1;
						GameContext.GetInstance().PreLoadConfig.LoadAssetInCompressAB(loadAsset, GetBytesFromABCallback);
					}
					else
					{
						// Out of retries: the path ends as an empty asset, as on the other paths.
						AssetPool.AddEmptyAsset(loadAsset.physicalPath);
						_loadingSet.Remove(loadAsset.physicalPath);
					}
				}
				else
				{
					tryLoadABTimesDic[loadAsset.physicalPath] = 1;
					GameContext.GetInstance().PreLoadConfig.LoadAssetInCompressAB(loadAsset, GetBytesFromABCallback);
				}
				return;
			}

			UnityEngine.Object[] reqObjs = null;
			// On success the bundle is loaded from memory and its assets are extracted
			// synchronously, then parsed and unloaded like a file load.
			AssetBundle ab = AssetBundle.LoadFromMemory(loadAsset.bytesFromAB);
			reqObjs = ab.LoadAllAssets();

			ParseLoadedAssetBundleByObjs(loadAsset.physicalPath, loadAsset.holdTime, reqObjs, ab);
			reqObjs = null;

			_loadingSet.Remove(loadAsset.physicalPath);
			if (loadAsset.physicalPath != SHADER_BUNDLE_PHYSICAL_PATH)
			{
				ab.Unload(false);
			}
		}
    
		/// <summary>
		/// Returns the URL unchanged, and the local routes pass it straight to LoadFromFile.
		/// </summary>
		private string ConvertUrlToPath(string url)
		{
			return url;
		}

		/// <summary>
		/// Parses the objects, then unloads the bundle unless it is the shader bundle.
		/// </summary>
		private void HandleWwwContentRemoteByObjs(string physicalPath, int holdTime, UnityEngine.Object[] objs, AssetBundle bundle)
		{
			ParseLoadedAssetBundleByObjs(physicalPath, holdTime, objs, bundle);
			if (physicalPath != SHADER_BUNDLE_PHYSICAL_PATH)
			{
				bundle.Unload(false);
			}
		}

		/// <summary>
		/// Only the shader bundle passes its AssetBundle to the pool; every other bundle passes
		/// just its objects.
		/// </summary>
		private void ParseLoadedAssetBundleByObjs(string physicalPath, int holdTime, UnityEngine.Object[] objs, AssetBundle bundle)
		{
			if (physicalPath == SHADER_BUNDLE_PHYSICAL_PATH)
			{
				AssetPool.ParseShaderBundleByObjs(physicalPath, holdTime, objs, bundle);
			}
			else
			{
				AssetPool.ParseBundleByObjs(physicalPath, holdTime, objs);
			}
		}

		/// <summary>
		/// Builds a WWW URL from the first source that matches: the editor folder, then the local
		/// resource folder when LocalAssetDict has the path, else streaming assets after
		/// ToLocalPath. Only DoLoadAssetRecord calls it.
		/// </summary>
		private string GetAssetUrl(string physicalPath)
		{
			if (AssetManager.Editor)
			{
				return LOADPATH_PREFIX + AssetManager.EditorResPath + "/" + physicalPath;
			}
			else if (AssetManager.LocalAssetDict.ContainsKey(physicalPath))
			{
				return LOADPATH_PREFIX + AssetManager.LocalResPath + "/" + physicalPath;
			}
			else
			{
				physicalPath = LoadTask.ToLocalPath(physicalPath);
				return Application.streamingAssetsPath + "/" + physicalPath;
			}
		}

		/// <summary>
		/// Picks the source in this order: the editor folder, the local resource folder as a plain
		/// path without the prefix, a subpackage URL, else dataPath plus "!assets/". Only the
		/// subpackage case sets isRemote, and only the last case sets isInStreamingAssets.
		/// </summary>
		private string GetAssetLoadFromFileUrl(string physicalPath, out bool isRemote, out bool isInStreamingAssets)
		{
			isRemote = false;
			isInStreamingAssets = false;

			if (AssetManager.Editor)
			{
				return LOADPATH_PREFIX + AssetManager.EditorResPath + "/" + physicalPath;
			}
			else if (AssetManager.LocalAssetDict.ContainsKey(physicalPath))
			{
					return AssetManager.LocalResPath + "/" + physicalPath;
			}
			//修改离线包资源读取
		    if (CSSubpackageManager.GetInstance().IsSubpackage && CSSubpackageManager.GetInstance().HaveSubpackagePhysicalFile(physicalPath))
			{
				isRemote = true;
				return GameContext.GetInstance().SubpackPath + "/" + CSSubpackageManager.GetInstance().subpackVersion + "/" + physicalPath;
			}
			isInStreamingAssets = true;
			physicalPath = LoadTask.ToLocalPath(physicalPath);
			return Application.dataPath + "!assets/" + physicalPath;
		}
		

		#region 捕获资源加载完成并进行处理-Start/Stop
		/// <summary>
		/// Calls PollLoadingEntry once per frame for as long as the loader exists.
		/// </summary>
		private IEnumerator DaemonHandleAssetLoaded()
		{
			while (true) {
				LoadingEntryManager.PollLoadingEntry ();
				yield return null;
			}
		}
		#endregion


		#region 自动删除无引用资源-Start/Stop

		/// <summary>
		/// The pass that deletes and resets the counter does not yield, so that pass runs in the
		/// same frame as the next increment. Zero-referenced assets are therefore deleted once
		/// every ten frames after the first.
		/// </summary>
		private IEnumerator DaemonDeleteAsset()
		{
			while (true)
			{
				if (_interval == 10)
				{
					_interval = 0;
					AssetPool.DeleteZeroReferencedAsset(false);
				}
				else
				{
					_interval++;
					yield return null;
				}
			}
		}
		#endregion


		#region 加载资源相关方法
		/// <summary>
		/// Queues the paths that are not yet known, then registers the callback for the whole
		/// array; paths that are already pooled or in flight are only registered.
		/// </summary>
		public void Load(string[] physicalPaths, int holdTime, Action<UnityEngine.Object> callback, int loadMode)
		{
			this.EnqueuePhysicalPathList(physicalPaths, holdTime, loadMode);

			LoadingEntryManager.LoadEntry (physicalPaths, callback);
		}

		/// <summary>
		/// Each array in the list is queued the same way, and one callback receives the whole list.
		/// </summary>
		public void Load(List<string[]> physicalPathsList, int holdTime, Action<List<UnityEngine.Object>> callback, int loadMode)
		{
			for (int i = 0; i < physicalPathsList.Count; i++)
			{
				this.EnqueuePhysicalPathList(physicalPathsList[i], holdTime, loadMode);
			}

			LoadingEntryManager.LoadEntry (physicalPathsList, callback);
		}

		private void EnqueuePhysicalPathList(string[] physicalPaths, int holdTime, int loadMode)
		{
			for (int i = 0; i < physicalPaths.Length; i++)
			{
				string physicalPath = physicalPaths[i];
				// A duplicate within one call or across calls yields a single request, and that
				// request keeps the holdTime and loadMode of the first caller.
				if (!AssetPool.HasAsset(physicalPath) && !_toLoadSet.Contains(physicalPath) && !_loadingSet.Contains(physicalPath))
				{
					LoadAsset loadAsset = new LoadAsset(physicalPath, holdTime, loadMode);
					_toLoadQueue.Enqueue(loadAsset);
					_toLoadSet.Add(physicalPath);
				}
			}
		}
		#endregion
	}
}
