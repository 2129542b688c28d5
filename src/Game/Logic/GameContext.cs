/*
 * Holds the game's shared startup state and runs the boot sequence from first scene to the "Main"
 * scene. Activate stores the root object and creates the MD5 hasher, then InitContext sets storage
 * paths, finds the canvas and UI camera, sets up the main camera, and chains processors so that
 * each one's end event starts the next. The chain ends in OnCompleted, which starts Lua. From
 * there the callbacks run in this order: DealPatchVersion, InitLocalAssetDict, InitLuaAssetLoader,
 * InitSubpackage and DealSetupLuaFiles. The last one publishes this object to Lua as "ctx", builds
 * the socket and dispatcher, and loads the scene once asset records arrive. Settings come from a
 * local base-setting JSON and may be replaced by server values; isGetRemoteCfg stops later file
 * reads from replacing server-supplied CDN paths.
 */
using UnityEngine;
using kernel;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SLua;
using GameDictionary = System.Collections.Generic.Dictionary<string, bool>;
using LitJson;
using Game.Asset;
using UnityEngine.UI;

namespace Game.Logic
{
    /// <summary>
    /// Exposed to Lua through SLua; members tagged DoNotToLua stay reachable from C# only.
    /// </summary>
    [SLua.CustomLuaClass]
    public class GameContext
    {
        /// <summary>
        /// Created lazily by GetInstance; it stays empty of real state until Activate is called.
        /// </summary>
        private static GameContext instance = null;

        /// <summary>
        /// Creates the instance on first call and returns the same object afterwards, so C# and Lua
        /// share one set of paths, flags and network objects.
        /// </summary>
        public static GameContext GetInstance()
        {
            if (instance == null)
            {
                instance = new GameContext();
            }
            return instance;
        }

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an instance.
        /// </summary>
        private GameContext()
        {
        }

        private GameObject root;
        private GameEnter gameEnter;

        //Android中是file:///android_asset  apk文件中的文件
        //非Android中是 file:// 本地路径的文件
        private string localPath;

        /// <summary>
        /// InitContext sets this to Application.persistentDataPath; ApkTmpPath is built under it.
        /// </summary>
        public string LocalPath
        {
            get { return localPath; }
        }

        //存储在手机中的资源
        private string localResPath;

        /// <summary>
        /// Set to persistentDataPath plus "/res", or "/res_theone" when the stored flag under
        /// TheOneKey is "1"; the same value is copied into AssetManager.LocalResPath.
        /// </summary>
        public string LocalResPath
        {
            get { return localResPath; }
        }
        //编辑器

        private string editorResPath;

        /// <summary>
        /// The working directory with backslashes turned into forward slashes, followed by
        /// "/../release/" and the platform name from Utils.GetPlatform.
        /// </summary>
        public string EditorResPath
        {
            get { return editorResPath; }
        }
        //CDN资源
        private string cdnPath;

        /// <summary>
        /// Taken from the local base setting until server config has been parsed; after that only
        /// ConvertPhpBaseSetting changes it. SetMixPaths builds RemotePath, PatchPath and
        /// SubpackPath from it.
        /// </summary>
        public string CdnPath
        {
            get { return cdnPath; }
        }

        //CDN资源
        private string theOneCdnPath;

        public string TheOneCdnPath
        {
            get { return theOneCdnPath; }
        }

        //远程资源
        private string remotePath;

        /// <summary>
        /// Derived in SetMixPaths; for example, a cdnPath of "A" on Android gives "A/android".
        /// </summary>
        public string RemotePath
        {
            get { return remotePath; }
        }

        private string patchPath;

        /// <summary>
        /// Derived in SetMixPaths, e.g. "A/android_patch"; LoadRemoteSpriteRes appends
        /// RemoteResVersion to it.
        /// </summary>
        public string PatchPath
        {
            get { return patchPath; }
        }

        private string subpackPath;

        public string SubpackPath
        {
            get { return subpackPath; }
        }

        /// <summary>
        /// Stays empty until a server config containing server_list_path is parsed.
        /// </summary>
        private string serverListPath = string.Empty;

        public string ServerListPath
        {
            get { return serverListPath; }
        }

        private string tmpPath;

        /// <summary>
        /// persistentDataPath plus "/tmp", or "/tmp_theone" under the same flag that switches
        /// LocalResPath.
        /// </summary>
        public string TmpPath
        {
            get { return tmpPath; }
        }

        //下载apk的临时路径
        public string ApkTmpPath;

        //远程apk目录
        private string checkApkPath;

        public string CheckApkPath
        {
            get { return checkApkPath; }
        }

        //是否为调试版
        private bool isDebug = false;
        /// <summary>
        /// Overwritten by each ConvertLocalBaseSetting call; when true, OnRemoteSpriteLoadFailure
        /// logs the failing path and error.
        /// </summary>
        public bool IsDebug
        {
            get { return isDebug; }
            set { this.isDebug = value; }
        }

        /// <summary>
        /// Private and only read in InitContext, where a true value turns on AssetManager.Editor.
        /// </summary>
        private bool editor = false;
        //是否为编辑器

        public bool Editor
        {
            get { return editor; }
        }

        /// <summary>
        /// Created in Activate; GetMd5String dereferences it, so hashing needs Activate to have run
        /// first.
        /// </summary>
        private MD5 md5 = null;
        //Apk版本

        private string apkVersion;

        public string ApkVersion
        {
            get { return apkVersion; }
        }

        //资源版本
        private string resVersion;

        /// <summary>
        /// Loaded from the local base setting; it is also copied into RemoteResVersion while the
        /// verify flag is "true".
        /// </summary>
        public string ResVersion
        {
            get { return resVersion; }
            set { this.resVersion = value; }
        }

        //远程资源版本
        private string remoteResVersion;

        /// <summary>
        /// Set from the server's res_version, from a remote BaseSetting, or from the local
        /// ResVersion in verify mode; LoadRemoteSpriteRes uses it as the version folder under
        /// PatchPath.
        /// </summary>
        public string RemoteResVersion
        {
            get { return this.remoteResVersion; }
            set { this.remoteResVersion = value; }
        }

        //是否检测apk
        private bool checkApk;

        public bool CheckApk
        {
            get { return checkApk; }
        }

        //下载的apk路径
        private string downloadApkPath;

        public string DownloadApkPath
        {
            get { return downloadApkPath; }
        }

        //游戏名称
        public string GameName
        {
            get { return CSVersion.GameName; }
        }

        public string GamePackageName
        {
            get { return CSVersion.GamePackageName; }
        }

        //加载页的前缀
        private string loadingName = "xfhx";
        public string LoadingName
        {
            get { return loadingName; }
            set { loadingName = value; }
        }

        /// <summary>
        /// Returned directly by SdkCallFunc when asked for "LocalPlatformChannleId", without a
        /// native call.
        /// </summary>
        public string LocalPlatformChannleId = string.Empty;//充值用到的平台id
        private string pfChannleId = "888";

        /// <summary>
        /// Keeps its default until InitChannleInfo replaces it with the native value, mapped
        /// through doCheckChangeInfo.
        /// </summary>
        public string PlatformChannleId
        {
            get { return pfChannleId; }
        }

        private string channelGroupId = "666";

        public string ChannelGroupId
        {
            get { return channelGroupId; }
        }

        private string pfName = string.Empty;

        public string PlatformName
        {
            get { return pfName; }
        }

        private string appVersion = string.Empty;
        // 强更/强升APK版本
        public string AppVersion
        {
            get { return appVersion; }
        }

        private string appBundleId = string.Empty;
        // 强更/强升APK安装包名
        public string AppBundleId
        {
            get { return appBundleId; }
        }

        /// <summary>
        /// Kept as a string; only an exact, case-sensitive "true" counts as verify mode in
        /// IsVerifyForCS.
        /// </summary>
        private string checkVerify = "false";
        public string CheckVerify
        {
            get { return checkVerify; }
            set { checkVerify = value; }
        }

        [DoNotToLua]
        public static byte[] lastVersionByte;
        [DoNotToLua]
        public double EndTimeOfVerify;

        [DoNotToLua]
        public static bool IsVerifyForCS
        {
            get
            {
                // Compares the string exactly, so "True" or "1" leave verify mode off.
                return GetInstance().CheckVerify.Equals("true");
            }
        }

        /// <summary>
        /// These switches are strings with fixed defaults and change only when the server map
        /// contains the matching key; InitBugLog compares RemoteLog to the exact string "true".
        /// </summary>
        private string checkPlayCG = "false";
        public string CheckPlayCG
        {
            get { return checkPlayCG; }
        }

        private string remoteLog = "true";
        public string RemoteLog
        {
            get { return remoteLog; }
        }
        private string checkShowCharge = "true";
        public string CheckShowCharge
        {
            get { return checkShowCharge; }
        }
        private string checkShowSDK = "true";
        public string CheckShowSDK
        {
            get { return checkShowSDK; }
        }
        private string checkAssetMd5 = "true";
        public string CheckAssetMd5
        {
            get { return checkAssetMd5; }
        }

        private NormalJson serverListConfig;
        public NormalJson ServerListConfig
        {
            get { return serverListConfig; }
            set { serverListConfig = value; }
        }

        /// <summary>
        /// Exposed to Lua through ValueBackups_4 as a plain string.
        /// </summary>
        private string methodVersion = "8";//lua热更新 method 3 getupdateresconfig 4 initconnect 5 achievementdot 6 html真机新增 7 buylimit 8 1.2.2面具
        private string valueBackups_1 = "";
        private string valueBackups_2 = "";
        private string valueBackups_3 = "";
        private string valueBackups_4 = "";
        private string valueBackups_5 = "";

        public string ValueBackups_1
        {
            get { return LoadingName; }
        }

        public string ValueBackups_2
        {
            get { return valueBackups_2; }
        }

        public string ValueBackups_3
        {
            get { return "GetMd5String"; }
        }

        public string ValueBackups_4
        {
            get { return methodVersion; }
        }

        public string ValueBackups_5
        {
            get { return valueBackups_5; }
        }

        /// <summary>
        /// Reset to false in InitContext and set to true only at the end of a ConvertPhpBaseSetting
        /// run that threw no exception; while true, local and remote base settings no longer
        /// replace the CDN and download paths.
        /// </summary>
        private bool isGetRemoteCfg = false;//是否已经拉取到服务器的配置信息，在ConvertPhpBaseSetting处给true
        [DoNotToLua]
        public bool isInitRemoteData = true;//rhsdk中说已拿到ip头信息，可以初始化hpSDK

        public string InfoData = "[]";//用于存储支付等信息,启动时默认为[]
        public string OtherInfoData = "[]";//用于存储游戏link信息,启动时默认为[]
        [DoNotToLua]
        public string PlatFormInfoData = "[]";//用于存储游戏平台id，用来改变发包方式
        [DoNotToLua]
        public Dictionary<string, string> rhPlatformIdToOldPlatformIdDic = new Dictionary<string, string>() {{"sy|74", "syxfhxtt2"}};//role & hp
        [DoNotToLua]
        public Dictionary<string, string> rhPlatformNameToOldPlatformNameDic = new Dictionary<string, string>() {{"syrh|74", "syxfhx"}};
        [DoNotToLua]
        public Dictionary<string, string> rhSubPlatformIdToOldSubPlatformIdDic = new Dictionary<string, string>();
        public string Location = "cn";


        /// <summary>
        /// Defaults to true; ConvertPhpBaseSetting clears it only when needhotswap is exactly
        /// "false".
        /// </summary>
        private bool needHotswap = true;

        public bool NeedHotswap
        {
            get { return needHotswap; }
            set { needHotswap = value; }
        }

        /// <summary>
        /// Must run before anything that uses root or md5: InitContext adds a component to root and
        /// positions its camera, and GetMd5String needs the hasher.
        /// </summary>
        public void Activate(GameEnter gameEnter)
        {
            this.gameEnter = gameEnter;
            this.root = gameEnter.gameObject;
            this.md5 = MD5.Create();
            InitContext();
        }

        public string hotswapLuaTxt;
        GameObject canvasContainer;
        public GameObject CanvasContainer
        {
            get { return this.canvasContainer; }
        }

        GameObject baseCanvas;
        public GameObject BaseCanvas
        {
            get { return this.baseCanvas; }
        }

        private Camera mainCamera;
        public Camera MainCamera
        {
            get { return this.mainCamera; }
        }
        private Camera uiCamera;
        public Camera UICamera
        {
            get { return uiCamera; }
        }

        ProtocolDispatcher protocolDispatcher;
        [DoNotToLua]
        public ProtocolDispatcher ProtocolDispatcher
        {
            get { return this.protocolDispatcher; }
        }
        SmartSocket socket;
        LuaTableProxy lua_connection;

        public SmartSocket Socket
        {
            get { return socket; }
        }

        CSLoadingPage loadingPage;
        public CSLoadingPage LoadingPage
        {
            get { return loadingPage; }
            set { loadingPage = value; }
        }

        CSPreLoadConfig preLoadConfig;

        [DoNotToLua]
        public CSPreLoadConfig PreLoadConfig
        {
            get { return preLoadConfig; }
            set { preLoadConfig = value; }
        }


        LoaderManager loaderManager;
        [DoNotToLua]
        public LoaderManager LoaderManager
        {
            get { return this.loaderManager; }
        }

        LuaState luaState;
        public LuaState LuaState
        {
            get { return luaState; }
        }

        SceneMgr sceneManager;
        public SceneMgr SceneManager
        {
            get
            {
                return sceneManager;
            }
        }

        CSLuaAssetLoader dmAssetLoader = null;
        [DoNotToLua]
        public CSLuaAssetLoader DmAssetLoader
        {
            get { return dmAssetLoader; }
        }

        CSAlertWindow alertWindow;
        [DoNotToLua]
        public CSAlertWindow AlertWindow
        {
            get
            {
                // Built on first access, so a window exists even if nothing created one earlier.
                if (alertWindow == null)
                {
                    alertWindow = new CSAlertWindow();
                }
                return alertWindow;
            }
        }

        private string networkType;

        [DoNotToLua]
        public string NetworkType
        {
            get
            {
                // Asked once and cached; if the native call throws, the "WIFI" fallback is cached
                // and later reads do not query again.
                if (networkType == null)
                {
                    networkType = GetNetworkType();
                }
                return networkType;
            }
        }

        VersionReader newestAssetVersionReader;

        [DoNotToLua]
        public VersionReader NewestAssetVersionReader
        {
            get { return this.newestAssetVersionReader; }
        }

        /// <summary>
        /// The screen fields are computed in CameraInit in landscape terms (width is the longer
        /// side) and can be overwritten through their setters.
        /// </summary>
        private int screenWidth;
        public int ScreenWidth
        {
            get { return this.screenWidth; }
            set { this.screenWidth = value; }
        }
        private int screenHeight;
        public int ScreenHeight
        {
            get { return this.screenHeight; }
            set { this.screenHeight = value; }
        }
        private float cameraOffsetX;
        public float CameraOffsetX
        {
            get { return this.cameraOffsetX; }
            set { this.cameraOffsetX = value; }
        }
        private float cameraOffsetY;
        public float CameraOffsetY
        {
            get { return this.cameraOffsetY; }
            set { this.cameraOffsetY = value; }
        }
        private float screenScaleX = 0;
        public float ScreenScaleX
        {
            get { return this.screenScaleX; }
            set { this.screenScaleX = value; }
        }
        private float screenScaleY = 0;
        public float ScreenScaleY
        {
            get { return this.screenScaleY; }
            set { this.screenScaleY = value; }
        }

        /// <summary>
        /// Runs once from Activate. It sets paths first because AssetManager and the processors
        /// read them, then finds scene objects and builds the startup chain.
        /// </summary>
        private void InitContext()
        {
            this.localPath = Application.persistentDataPath;
            this.localResPath = Application.persistentDataPath + "/" + "res";
            this.editorResPath = Directory.GetCurrentDirectory().Replace("\\", "/") + "/../release/" + Utils.GetPlatform();
            this.isGetRemoteCfg = false;
            appVersion = Application.version;
            // If reading the bundle identifier throws, the error is logged and appBundleId stays
            // empty instead of aborting startup.
            try
            {
                appBundleId = Application.bundleIdentifier;
            }
            catch (Exception)
            {
                Debug.LogError("Application.bundleIdentifier Error");
            }

            // PlayerPrefs.GetString returns an empty string for a missing key, so a fresh install
            // leaves TheOneFlag empty and keeps the default folders.
            this.TheOneFlag = PlayerPrefs.GetString(this.TheOneKey);
            this.tmpPath = Application.persistentDataPath + "/" + "tmp";
            // A stored "1" moves both the resource and temp folders to their "_theone" variants,
            // keeping those downloads in separate directories.
            if (IsTheone(PlayerPrefs.GetString(this.TheOneKey)))
            {
                this.localResPath = Application.persistentDataPath + "/res_theone";
                this.tmpPath = Application.persistentDataPath + "/tmp_theone";
            }
            // AssetManager gets its paths here, before any processor or loader runs.
            AssetManager.LocalResPath = this.localResPath;
            AssetManager.EditorResPath = this.editorResPath;

            this.ApkTmpPath = this.localPath + "/" + "xcqy_download.apk";

            // GameObject.Find returns null when the object is absent, so a missing CanvasContainer
            // throws here; the canvas is kept alive across GotoGame's scene load.
            canvasContainer = GameObject.Find("CanvasContainer").gameObject;
            GameObject.DontDestroyOnLoad(canvasContainer);

            baseCanvas = canvasContainer.transform.Find("BaseCanvas").gameObject;

            // The UI camera and the EventSystem are also marked DontDestroyOnLoad, so they survive
            // the switch to "Main".
            this.uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
            GameObject.DontDestroyOnLoad(uiCamera);
            GameObject.DontDestroyOnLoad(GameObject.Find("EventSystem").gameObject);

            //加载渲染器
            loaderManager = root.AddComponent<LoaderManager>();

            if (editor)
            {
                AssetManager.Editor = true;
            }


            //摄像机初始化
            CameraInit();
            //shader设置
            CSShaderManager.GetInstance().TempInitShader();

            //文件处理器
            PreLoadConfigProcessor preLoadProcessor = new PreLoadConfigProcessor(this);
            // ReadBaseSetting and InitBugLog are wrapped in ActionProcessor so that plain methods
            // can sit in the same chain as the processors.
            CheckLocalApkVersionProcessor checkApkProcessor = new CheckLocalApkVersionProcessor(this);
            BaseSettingProcessor baseSettingProcessor = new BaseSettingProcessor(this);
            ActionProcessor readBaseSettingActionProcessor = new ActionProcessor(ReadBaseSetting);
            ActionProcessor bugLogActionProcessor = new ActionProcessor(InitBugLog);
            LoadingPageProcessor loadingPageProcessor = new LoadingPageProcessor(this);
            CheckRemoteApkProcessor checkRemoteApkProcessor = new CheckRemoteApkProcessor(this);

            // Each AddEndEvent registers the next step, giving this order: preload config, local
            // APK check, base setting, ReadBaseSetting, loading page, remote APK check, crash log
            // setup, then OnCompleted.
            preLoadProcessor.AddEndEvent(checkApkProcessor.Deal);
            checkApkProcessor.AddEndEvent(baseSettingProcessor.Deal);
            baseSettingProcessor.AddEndEvent(readBaseSettingActionProcessor.Deal);
            readBaseSettingActionProcessor.AddEndEvent(loadingPageProcessor.Deal);
            loadingPageProcessor.AddEndEvent(checkRemoteApkProcessor.Deal);
            checkRemoteApkProcessor.AddEndEvent(bugLogActionProcessor.Deal);
            bugLogActionProcessor.AddEndEvent(OnCompleted);

            //开始
            preLoadProcessor.Deal();
        }

        //读取配置结束后
        private void OnCompleted()
        {
            // Relies on preLoadConfig and loadingPage having been assigned by the time the chain
            // ends; Lua is then initialized with DealPatchVersion as its completion callback.
            preLoadConfig.LoadAB();
            this.loadingPage.Show("初始化环境");
            LuaSvrManager.GetInstance().Initialize(null, DealPatchVersion);
        }


        /// <summary>
        /// Loads targetName from PatchPath/RemoteResVersion; for example, "A/android_patch" and
        /// version "12" give a root of "A/android_patch/12". The callback receives a Sprite on
        /// success and null on failure.
        /// </summary>
        public void LoadRemoteSpriteRes(string targetName, Action<UnityEngine.Object> callBack)
        {
            string root = this.PatchPath + "/" + this.RemoteResVersion;
            LoadTask task = new LoadTask(root, targetName, OnRemoteSpriteLoaded, OnRemoteSpriteLoadFailure);
            task.DataGetedCallBack = callBack;
            this.LoaderManager.LoadFile(task);
        }

        /// <summary>
        /// Failure is logged only in debug builds; the callback still gets null so the caller can
        /// decide how to react.
        /// </summary>
        private void OnRemoteSpriteLoadFailure(LoadTask task)
        {
            //由上层来处理但下层记录

            if (isDebug)
            {
                Debug.LogError(string.Format("LRSS文件加载失败 {0}/{1}，原因: {2}", task.root, task.path, task.www.error));
            }

            if (task.DataGetedCallBack != null)
            {
                task.DataGetedCallBack(null);
            }
        }

        private void OnRemoteSpriteLoaded(LoadTask task)
        {
            WWW www = task.www;
            Texture2D texture = www.texture;
            // Builds a sprite covering the whole texture with its pivot at the centre (0.5, 0.5).
            UnityEngine.Object obj = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            if (task.DataGetedCallBack != null)
            {
                task.DataGetedCallBack(obj);
            }
        }


        /// <summary>
        /// The asset updater checks first and then hands over to the hotswap processor, which
        /// continues with InitLocalAssetDict.
        /// </summary>
        private void DealPatchVersion()
        {
            HotswapProcessor hotswapProcessor = new HotswapProcessor(InitLocalAssetDict);

            AssetUpdater updater = new AssetUpdater(hotswapProcessor.Deal);
            updater.DoCheck();
        }



        void InitLocalAssetDict()
        {
            // Reads the version JSON from LocalResPath; GetVersionAsset and DoCheckAssetMd5 use
            // this reader later.
            string versionPath = LocalResPath + @"/" + CompressHelper.GetVersionJson;
            this.newestAssetVersionReader = new VersionReader(false, versionPath, null);

            // 路径存在的情况下 则遍历获取本地文件的路径记录表
            if (Directory.Exists(this.localResPath))
            {
                // Adds only the top-level file names of LocalResPath to the shared LocalAssetDict;
                // Dictionary.Add throws if a name is already there.
                ScanLocalFile(Game.Asset.AssetManager.LocalAssetDict, new DirectoryInfo(this.localResPath));

            }
            //加载图片
            InitLuaAssetLoader();
        }

        void InitLuaAssetLoader()
        {
            this.LoadingPage.Show("正在加载文件中（不消耗流量）");
            // InitSubpackage runs once the Lua asset loader has finished loading.
            dmAssetLoader = new CSLuaAssetLoader(this, InitSubpackage);
            dmAssetLoader.Load();
        }


        private void InitSubpackage()
        {
            Debug.Log("[InitSubpackage]所有资源文件已经准备");
            // DealSetupLuaFiles is passed as the completion callback for subpackage setup.
            CSSubpackageManager.GetInstance().Init(DealSetupLuaFiles);
        }

        void DealSetupLuaFiles()
        {
            this.luaState = LuaSvrManager.GetInstance().LuaState;
            // "ctx" is set in the Lua state before SetupFiles runs the Lua files.
            this.luaState["ctx"] = this;

            LuaSvrManager.GetInstance().SetupFiles();

            this.loadingPage.Show("正在进入游戏...");
            // These static hooks route asset parsing and UI material, sprite and font lookups
            // through the game's asset manager.
            AssetBridge.Parse = ComponentAssembler.Parse;

            Image.GetMaterial = AssetManager.GetUIAssemblyObject;
            Image.GetSprite = AssetManager.GetUIAssemblyObject;
            Text.GetFont = AssetManager.GetUIAssemblyObject;

            AssetManager.GetInstance();
            // GotoGame is called once the resource asset records are available.
            AssetManager.GetAssetRecord(CompressHelper.GetResourcesAssets, GotoGame);
            sceneManager = new SceneMgr();
            if (CompressHelper.platform.Equals("android") || CompressHelper.platform.Equals("ios"))
            {
                // Sleep checking is enabled only when CompressHelper.platform is "android" or
                // "ios".
                CSSleepManager.GetInstance().canCheck = true;
            }

            //连接对象
            lua_connection = new LuaTableProxy("Connection");

            //建立链接
            socket = new SmartSocket(luaState, lua_connection);
            // The socket and dispatcher are created last; until then Tick does nothing.
            protocolDispatcher = new ProtocolDispatcher(socket, luaState, lua_connection);
        }

        private void GotoGame()
        {
            // Replaces the current scene with "Main"; objects marked DontDestroyOnLoad in
            // InitContext stay alive.
            Application.LoadLevel("Main");
        }

        //摄像机初始化
        public void CameraInit()
        {
            // root must carry a Camera, or the following setters throw.
            this.mainCamera = root.GetComponent<Camera>();
            this.mainCamera.orthographicSize = 2.0f;
            this.mainCamera.orthographic = true;
            this.mainCamera.backgroundColor = Color.black;
            this.mainCamera.clearFlags = CameraClearFlags.Color;
            this.mainCamera.depth = 1.0f;
            this.mainCamera.nearClipPlane = -20f;
            this.mainCamera.farClipPlane = 1000f;

            root.name = root.tag = "MainCamera";

            // Portrait and landscape are treated the same way: a 1080x1920 screen is stored as
            // width 1920 and height 1080.
            if (Screen.width > Screen.height)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;
            }
            else
            {
                screenWidth = Screen.height;
                screenHeight = Screen.width;
            }
            // With orthographicSize 2 the view is 4 world units tall, so perPix is units per
            // pixel. At 1920x1080, perPix is about 0.0037, offsetX is about 3.56, offsetY is
            // always 2, and both scales are 0.5 (960/1920 and 540/1080).
            float perPix = 4.0f / this.screenHeight;
            this.cameraOffsetX = this.screenWidth * 0.5f * perPix;
            this.cameraOffsetY = this.screenHeight * 0.5f * perPix;
            this.screenScaleX = 960f / this.screenWidth;
            this.screenScaleY = 540f / this.screenHeight;
        }

        /// <summary>
        /// Before InitContext has added the LoaderManager, the action is dropped and only an error
        /// is logged.
        /// </summary>
        public void InvokeNextFrame(Action action)
        {
            if (loaderManager != null)
            {
                loaderManager.InvokeNextFrame(action);
                return;
            }
            
            Log.Error("LoaderManager还没有初始化!");
            
        }

        /// <summary>
        /// Behaves like InvokeNextFrame but passes count to the loader; with no loader the action
        /// is dropped.
        /// </summary>
        public void InvokeNextNFrame(Action action, int count)
        {
            if (loaderManager != null)
            {
                loaderManager.InvokeNextNFrame(action,count);
            }
            else
            {
                Log.Error("LoaderManager还没有初始化!");
            }
        }

        /// <summary>
        /// Does nothing until DealSetupLuaFiles has created the dispatcher.
        /// </summary>
        public void Tick()
        {
            if (protocolDispatcher != null)
                protocolDispatcher.OnTick();
        }

        /// <summary>
        /// Sources are tried in order: a file already saved under LocalResPath, then the compressed
        /// bundle when isCompressAssets is set, and finally an asynchronous streaming-assets load
        /// that finishes in OnLoadBaseSettingCompleted.
        /// </summary>
        public void ReadBaseSetting()
        {
            String path = localResPath + "/" + CompressHelper.GetBaseSettingJson;
            String result = null;
            if (File.Exists(path))
            {
                result = File.ReadAllText(path);
            }
            else if (CSPreLoadConfig.isCompressAssets)
            {
                byte[] bytes = instance.preLoadConfig.GetBytesFromCompressAB(CompressHelper.GetBaseSettingJson);
                // 兼容未加密的老APK
                string text = Encoding.UTF8.GetString(bytes);
                // Text that already matches apkPattern is used as is; anything else is decoded
                // with the key string first.
                if (!CSPreLoadConfig.apkPattern.IsMatch(text))
                {
                    text = CSPreLoadConfig.DeCode(bytes, CompressHelper.GetKeyStr);
                    bytes = Encoding.UTF8.GetBytes(text);
                }
                result = Encoding.UTF8.GetString(bytes);
            }

            if (result == null)
            {
                // Reached only when neither the saved file nor the compressed bundle gave text.
                LoadTask task = LoadTask.CreateTaskCalRoot(CompressHelper.GetBaseSettingJson, OnLoadBaseSettingCompleted, null);
                instance.loaderManager.LoadFromStreaming(task);
            }
            else
            {
                BaseSetting setting = new BaseSetting(result);
                ConvertLocalBaseSetting(setting);
            }
        }

        void OnLoadBaseSettingCompleted(LoadTask task)
        {
            //需要响应网络问题
            byte[] bytes = task.www.bytes;
            string result = task.www.text;
            // 兼容①未加密的老APK②与ios压包的加密方式相同
            if (!CSPreLoadConfig.apkPattern.IsMatch(result))
            {
                result = CSPreLoadConfig.DeCode(bytes, CompressHelper.GetKeyStr);
            }
            // The WWW is disposed only after its bytes and text have been read.
            task.www.Dispose();
            BaseSetting setting = new BaseSetting(result);

            ConvertLocalBaseSetting(setting);
        }

        #region 从本地Json装换的数据

        public void ConvertLocalBaseSetting(BaseSetting setting)
        {
            //包含共同的部分
            this.isDebug = setting.IsDebug;
            apkVersion = setting.ApkVersion;
            resVersion = setting.ResVersion;

            //如果是通过审核
            if (GameContext.IsVerifyForCS)
            {
                this.RemoteResVersion = setting.ResVersion;
            }
            this.checkApk = setting.CheckApk;
            checkApkPath = setting.CheckApkPath;

            //如果要拉取服务器的信息，则后续会自动覆盖
            if (!this.isGetRemoteCfg)
            {
                this.downloadApkPath = setting.DownloadApkPath;
                this.cdnPath = setting.CdnPath;
                this.theOneCdnPath = setting.TheOneCdnPath;
            }
            // Rebuilds the platform paths from the current CDN values.
            SetMixPaths();
        }


        /// <summary>
        /// A null argument returns without changing anything. Any exception is logged, and
        /// isGetRemoteCfg stays false; fields assigned before the exception keep their new values.
        /// </summary>
        public void ConvertPhpBaseSetting(JsonData data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }
                IDictionary map = data;
                // These three keys are read without a Contains check, unlike every key that
                // follows.
                downloadApkPath = map["download_apk_path"].ToString();
                this.cdnPath = map["cdn_path"].ToString();
                this.theOneCdnPath = map["theone_cdn_path"].ToString();
                //res_version 有些情况没有
                if (map.Contains("res_version"))
                {
                    this.remoteResVersion = map["res_version"].ToString();
                }
                if (map.Contains("server_list_path"))
                {
                    this.serverListPath = map["server_list_path"].ToString();
                }

                // Runs right after the CDN fields change, before the optional switches are read.
                SetMixPaths();

                //开关审核值 
                if (map.Contains("check_verify"))
                {
                    this.checkVerify = map["check_verify"].ToString();
                    SdkCallFunc("CheckVerify", this.checkVerify);
                }

                if (map.Contains("is_play_cg"))
                {
                    this.checkPlayCG = map["is_play_cg"].ToString();
                    SdkCallFunc("CheckPlayCG", this.checkPlayCG);
                }

                if (map.Contains("remote_log"))
                {
                    this.remoteLog = map["remote_log"].ToString();
                }
                if (map.Contains("check_show_charge"))
                {
                    this.checkShowCharge = map["check_show_charge"].ToString();
                }
                if (map.Contains("check_show_sdk"))
                {
                    this.checkShowSDK = map["check_show_sdk"].ToString();
                }
                if (map.Contains("check_asset_md5"))
                {
                    this.checkAssetMd5 = map["check_asset_md5"].ToString();
                }
                if (map.Contains("needhotswap"))
                {
                    string hotswap = map["needhotswap"].ToString();
                    // Only the exact string "false" turns hotswap off; any other value turns it
                    // on.
                    if ("false".Equals(hotswap))
                    {
                        this.needHotswap = false;
                    }
                    else
                    {
                        this.needHotswap = true;
                    }
                }

                #region ValueBackups
                //valueBackups_1兼容旧包 可以作为loading前缀使用 暂定
                if (map.Contains("valueBackups_1"))
                {
                    this.valueBackups_1 = map["valueBackups_1"].ToString();
                }
                if (map.Contains("valueBackups_2"))
                {
                    this.valueBackups_2 = map["valueBackups_2"].ToString();
                }
                if (map.Contains("valueBackups_3"))
                {
                    this.valueBackups_3 = map["valueBackups_3"].ToString();
                }
                if (map.Contains("valueBackups_4"))
                {
                    this.valueBackups_4 = map["valueBackups_4"].ToString();
                }
                if (map.Contains("valueBackups_5"))
                {
                    this.valueBackups_5 = map["valueBackups_5"].ToString();
                }

                #endregion

                // Set last, so it is true only when the whole map was read without an exception.
                this.isGetRemoteCfg = true;
                this.isInitRemoteData = true;//暂时用于手动拖拽验证，强制改为true
            }
            catch (Exception e)
            {
                Log.Error("ConvertBaseSettingJson出错了:" + e.Message);
            }
        }

        /// <summary>
        /// Copies the CDN paths only while no server config has been received, but always replaces
        /// remoteResVersion. The mixed paths are not rebuilt here; they change at the next
        /// SetMixPaths call.
        /// </summary>
        public void ConvertRemoteBaseSetting(BaseSetting setting)
        {
            //如果还没有服务器信息，则进行设置
            if (!this.isGetRemoteCfg)
            {
                this.downloadApkPath = setting.DownloadApkPath;
                this.cdnPath = setting.CdnPath;
                this.theOneCdnPath = setting.TheOneCdnPath;
            }
            this.remoteResVersion = setting.ResVersion;
        }

        private void SetMixPaths()
        {
            // The mixed paths are built from the current CDN value; for example, cdnPath "A" on an
            // OSX player gives "A/mac", "A/mac_patch" and "A/subpatch_mac".
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    {
                        remotePath = cdnPath + "/" + "mac";
                        patchPath = cdnPath + "/" + "mac_patch";
                        subpackPath = cdnPath + "/subpatch_mac";
                    }
                    break;
                case RuntimePlatform.IPhonePlayer:
                    {
                        remotePath = cdnPath + "/" + "ios";
                        patchPath = cdnPath + "/" + "ios_patch";
                        subpackPath = cdnPath + "/subpatch_ios";
                        // Only iOS and Android switch to theOneCdnPath when the stored flag is
                        // "1"; Mac and the default branch always use cdnPath.
                        if (IsTheone(PlayerPrefs.GetString(this.TheOneKey)))
                        {
                            remotePath = theOneCdnPath + "/" + "ios";
                            patchPath = theOneCdnPath + "/" + "ios_patch";
                            subpackPath = theOneCdnPath + "/subpatch_ios";
                        }
                    }
                    break;
                case RuntimePlatform.Android:
                    {
                        remotePath = cdnPath + "/" + "android";
                        patchPath = cdnPath + "/" + "android_patch";
                        subpackPath = cdnPath + "/subpatch_android";
                        if (IsTheone(PlayerPrefs.GetString(this.TheOneKey)))
                        {
                            remotePath = theOneCdnPath + "/" + "android";
                            patchPath = theOneCdnPath + "/" + "android_patch";
                            subpackPath = theOneCdnPath + "/subpatch_android";
                        }
                    }
                    break;
                default:
                    {
                        remotePath = cdnPath + "/" + "pc";
                        patchPath = cdnPath + "/" + "pc_patch";
                        subpackPath = cdnPath + "/subpatch_pc";
                    }
                    break;
            }
        }

        /// <summary>
        /// 判断是否第一区，存储的键
        /// </summary>
        public string TheOneKey = "last_isfirst";
        /// <summary>
        /// 判断是否第一区，标志
        /// </summary>
        public string TheOneFlag = string.Empty;

        /// <summary>
        /// 判断是否第一区
        /// </summary>
        public bool IsTheone(string firstZone)
        {
            if (firstZone != null && firstZone.Equals("1"))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region  jar/dll
        //所有平台
        public void InitChannleInfo()
        {
            AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
            pfChannleId = activity.Call<string>("GetPlatformChanleId");
            channelGroupId = activity.Call<string>("GetKKKChanleId");
            pfName = activity.Call<string>("GetPlatformName");
            doCheckChangeInfo(pfChannleId, channelGroupId, pfName);
        }

        /// <summary>
        /// Each of the three values is replaced only when it is a key in its dictionary; the
        /// results then overwrite the stored fields.
        /// </summary>
        private void doCheckChangeInfo(string pfChannleIdTmp, string channelGroupIdTmp, string pfNameTmp)
        {
            Debug.Log("before change:   id = " + pfChannleIdTmp + ", subId = " + channelGroupId + ", name = " + pfNameTmp);
            //平台id为key，方便排查所属渠道
            if (rhPlatformIdToOldPlatformIdDic.ContainsKey(pfChannleIdTmp))
            {
                pfChannleIdTmp = rhPlatformIdToOldPlatformIdDic[pfChannleIdTmp];
            }
            if (rhSubPlatformIdToOldSubPlatformIdDic.ContainsKey(channelGroupIdTmp))
            {
                channelGroupIdTmp = rhSubPlatformIdToOldSubPlatformIdDic[channelGroupIdTmp];
            }
            if (rhPlatformNameToOldPlatformNameDic.ContainsKey(pfNameTmp))
            {
                pfNameTmp = rhPlatformNameToOldPlatformNameDic[pfNameTmp];
            }
            Debug.Log("after change:   id = " + pfChannleIdTmp + ", subId = " + channelGroupIdTmp + ", name = " + pfNameTmp + ", pfChannleId = " + pfChannleId);
            pfChannleId = pfChannleIdTmp;
            channelGroupId = channelGroupIdTmp;
            pfName = pfNameTmp;
        }

        /// <summary>
        /// 去调用sdk方法，会自动隔离有无方法
        /// </summary>
        public string SdkCallFunc(string funname, string args)
        {
            JsonData dataInfo = new JsonData();
            dataInfo["funname"] = funname;
            dataInfo["args"] = args;
            String result = string.Empty;

            if (funname.Equals("LocalPlatformChannleId"))
            {
                result = GameContext.GetInstance().LocalPlatformChannleId;
            }
            else
            {
                AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
                result = activity.Call<string>("SdkCallFunc", dataInfo.ToJson()); //调用Android中的方法

            }
            return result;
        }

        /// <summary>
        /// Returns the activity's answer, or "WIFI" if the call throws.
        /// </summary>
        public string GetNetworkType()
        {
            string result = "WIFI";
            try
            {
                AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
                result = activity.Call<string>("GetNetworkType");//调用Android中的方法
            }
            catch (Exception e)
            {
                Log.Error("获取网络链接类型出错了:" + e.Message);
            }
            return result;
        }

        #endregion

        #region 本地文件相关
        /// <summary>
        /// Walks the directory tree depth first and adds keys relative to path. For example, with
        /// path "" and files a.txt and sub/b.txt, the keys are "a.txt" and "sub/b.txt". A key that
        /// already exists makes Add throw.
        /// </summary>
        public static void ScanLocalDir(GameDictionary dict, string path, DirectoryInfo dir)
        {
            FileInfo[] fileInfo = dir.GetFiles();
            DirectoryInfo[] dirInfo = dir.GetDirectories();

            foreach (FileInfo info in fileInfo)
            {
                dict.Add(path + info.Name, true);
            }
            foreach (DirectoryInfo info in dirInfo)
            {
                ScanLocalDir(dict, path + info.Name + "/", info);
            }
        }

        /// <summary>
        /// Unlike ScanLocalDir, it adds only the bare names of files directly inside dir;
        /// subfolders are skipped.
        /// </summary>
        public static void ScanLocalFile(GameDictionary dict, DirectoryInfo dir)
        {
            FileInfo[] fileInfo = dir.GetFiles();

            foreach (FileInfo info in fileInfo)
            {
                dict.Add(info.Name, true);
            }
        }
        #endregion


        /// <summary>
        /// Frees unused Unity assets, then runs the .NET collector and Lua's collectgarbage;
        /// luaState must have been set by DealSetupLuaFiles.
        /// </summary>
        public void DoUnloadUnusedAssets()
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            luaState.doString("collectgarbage();");
        }

        /// <summary>
        /// The callback gets the text on success and "error:" plus a message on failure.
        /// Cache-busting is off and retries follow tryCount.
        /// </summary>
        public void GetRemoteTxt(string url, Action<string> callback, int tryCount)
        {
            RequestInfo info = new RequestInfo();
            info.useRandom = false;
            info.path = url;
            info.succeCallback = (www , args) => GetRemoteTxtSucc(www , args , callback);
            info.failCallback = (msg) => GetRemoteTxtFailed(msg, callback);
            info.alertTxt = "下载remotetxt信息失败，可能是网络不稳定，是否重试？";
            info.tryCount = tryCount;
            HttpRequest request = new HttpRequest(info);
            request.Download();
        }
        private void GetRemoteTxtSucc(WWW www, string args, Action<string> callback)
        {
            var text = www.text;
            www.Dispose();
            try
            {
                callback(text);
            }
            catch (Exception e)
            {
                // If the callback itself throws, it is called a second time with an "error:"
                // string.
                callback("error:" + e.Message);
            }
        }

        private void GetRemoteTxtFailed(string errormsg, Action<string> callback)
        {
            callback("error:" + errormsg);
        }

        //另一个重试CDN配置的接口
        public void GetRemoteTxtWithAlertTxt(string url, Action<string> callback, int tryCount, string alertTxt)
        {
            RequestInfo info = new RequestInfo();
            info.useRandom = false;
            info.path = url;
            info.succeCallback = (www, args) => GetRemoteTxtSuccWithAlertTxt(www, args, callback);
            info.failCallback = (msg) => GetRemoteTxtFailedWithAlertTxt(msg, callback);
            info.alertTxt = alertTxt;
            info.tryCount = tryCount;
            HttpRequest request = new HttpRequest(info);
            request.Download();
        }
        private void GetRemoteTxtSuccWithAlertTxt(WWW www, string args, Action<string> callback)
        {
            var text = www.text;
            www.Dispose();
            try
            {
                callback(text);
            }
            catch (Exception e)
            {
                callback("error:" + e.Message);
            }
        }

        private void GetRemoteTxtFailedWithAlertTxt(string errormsg, Action<string> callback)
        {
            callback("error:" + errormsg);
        }

        //新需求启动请求加速
        public void GetRemoteData(string url, Action<WWW> callbackTmp)
        {
            // Defaults to one retry and an empty alert text.
            this.GetRemoteData(url, callbackTmp, 1, string.Empty);//默认重试一次
        }

        public void GetRemoteData(string url, Action<WWW> callback, int tryCount, string alertTxt)
        {
            RequestInfo info = new RequestInfo();
            info.useRandom = false;
            //最后一个/
            int lastSlash = url.LastIndexOf('/');
            if (lastSlash != -1)
            {
                string basePath = url.Substring(0, lastSlash + 1);
                string fileName = url.Substring(lastSlash + 1);
                //为了显示area_port.txt这样无后缀文件不错乱
                info.path = string.Concat(basePath, LoadTask.ToLocalPath(fileName));
            }
            else
            {
                info.path = url;
            }
            info.succeCallback = (www, args) => GetRemoteDataSucc(www, args, callback);
            info.failCallback = (msg) => GetRemoteDataFailed(msg, callback);
            info.alertTxt = alertTxt;
            info.tryCount = tryCount;
            HttpRequest request = new HttpRequest(info);
            request.Download();
        }

        /// <summary>
        /// The WWW is passed on undisposed, so the callback owns it; if the callback throws, it is
        /// called again with null.
        /// </summary>
        private void GetRemoteDataSucc(WWW www, string args, Action<WWW> callback)
        {
            try
            {
                callback(www);
            }
            catch (Exception)
            {
                callback(null);
            }
        }

        private void GetRemoteDataFailed(string errormsg, Action<WWW> callback)
        {
            // Failures reach the caller only as a null WWW, with no error text.
            callback(null);
        }

        /// <summary>
        /// Loads from streaming assets with three routes: OnImageLoaded for a normal texture,
        /// OnImageLoadFailure, and GetBytesFromABForImage when the bytes come from a bundle.
        /// </summary>
        public void GetStreamingAssetsData(string url, Action<Texture> callbackTmp, int width, int height)
        {
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(url, this.OnImageLoaded, this.OnImageLoadFailure);
            loadTask.width = width;
            loadTask.height = height;
            loadTask.textureGetedCallBack = callbackTmp;
            loadTask.GetLoadTaskWithBytesFromABCallback = this.GetBytesFromABForImage;
            this.LoaderManager.LoadFromStreaming(loadTask);
        }

        private void OnImageLoadFailure(LoadTask obj)
        {
            // The WWW is disposed before the callback gets null.
            obj.www.Dispose();
            obj.textureGetedCallBack(null);
        }

        private void GetBytesFromABForImage(LoadTask obj)
        {
            Debug.Log(obj.path + " , === " + obj.width + ", ----------- " + obj.height);
            if (obj.bytesFromAB == null)
            {
                obj.www.Dispose();
                obj.textureGetedCallBack(null);
                return;
            }
            else
            {
                // Negative sizes are made positive with Math.Abs. BGRA32 uses 4 bytes per pixel,
                // so a 256x128 image expects 131072 raw bytes.
                Texture2D texture = new Texture2D(System.Math.Abs(obj.width), System.Math.Abs(obj.height), TextureFormat.BGRA32, false);
                texture.LoadRawTextureData(obj.bytesFromAB);
                texture.Apply();
                // The texture is handed over before the WWW is disposed; the texture does not
                // depend on it.
                obj.textureGetedCallBack(texture);
                obj.www.Dispose();
            }
        }

        private void OnImageLoaded(LoadTask obj)
        {
            Texture2D texture = obj.www.texture;
            obj.textureGetedCallBack(texture);
            obj.www.Dispose();
        }

        //此方法用于热更中的train模型（在lua环境中调用，且只有这里用到）
        public VersionAsset GetVersionAsset(string physicalPath)
        {
            // Returns null when the version reader has not been built yet or does not list the
            // path.
            if (newestAssetVersionReader != null && newestAssetVersionReader.dict.ContainsKey(physicalPath))
            {
                return newestAssetVersionReader.dict[physicalPath];
            }
            return null;
        }

        public void DoCheckAssetMd5(Action<string> callback)
        {
            // Checks the scanned local files against the newest version data; the result is
            // reported through callback.
            CheckAssetMd5Processor processor = new CheckAssetMd5Processor(callback, Game.Asset.AssetManager.LocalAssetDict, this.newestAssetVersionReader);
            processor.Deal();
        }

        void InitBugLog()
        {

            // Crash reporting starts only when RemoteLog is exactly "true", which is the default
            // unless the server changes it; error-level logs are then reported automatically.
            if (RemoteLog == "true")
            {
                BuglyAgent.ConfigDebugMode(false);
                BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
                BuglyAgent.ConfigAutoReportLogLevel(LogSeverity.LogError);
            }
        }

        public string GetGeTuiClientid()
        {
            string result = string.Empty;

            AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = ajc.GetStatic<AndroidJavaObject>("currentActivity");
            result = activity.Call<string>("GetGeTuiClientid");

            // A null from the native side becomes an empty string, so callers always get a string.
            if (result == null)
            {
                result = string.Empty;
            }

            return result;
        }

        public string GetMd5String(string str)
        {
            // Uses Encoding.Default, whose code page depends on the platform, so non-ASCII input
            // can hash differently across devices. The 16 hash bytes become 32 lowercase hex
            // characters.
            byte[] hs = md5.ComputeHash(Encoding.Default.GetBytes(str));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hs.Length; i++)
            {
                sb.Append(hs[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public string GetIDFA()
        {
            return "10000";
        }

        public bool IsIpv6()
        {
            return false;
        }

        public void InitShareSDK(LuaTable info)
        {
        }

        public void Share(LuaTable info, int type)
        {
        }
    }
}
