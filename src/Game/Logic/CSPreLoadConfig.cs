/*
 * Reads an optional index that maps each resource path to a byte range inside a packed archive,
 * then loads the launch config and hands control on through InitCompleted. DoLoadConfig reads the
 * index; if it is present, the listed archives are preloaded into dictABToBytes before
 * NormalStartEnterFunc reads the launch config, fills CSVersion and GameContext, optionally reads
 * a rename table, and schedules InitCompleted. Three methods later serve single files by slicing
 * cached archive bytes: LoadFileInCompressAB, LoadAssetInCompressAB and GetBytesFromCompressAB.
 * LoadAB loads the remaining archive lists and may unpack them into LocalResPath.
 */
using System;
using System.Collections.Generic;
using Game.Asset;
using LitJson;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Text;
using System.IO;

namespace Game.Logic
{
    public class CSPreLoadConfig
    {
        /// <summary>
        /// Set to true only when DoLoadConfig finds a usable index. While it is false, every
        /// archive lookup below answers with null bytes.
        /// </summary>
        public static bool isCompressAssets = false; //当前设备文件是否被压缩
        public System.Action InitCompleted;

        /// <summary>
        /// Matches a quoted apk_version field holding digits. BaseSettingProcessor uses it to tell
        /// plain JSON from XOR-encoded content.
        /// </summary>
        public static Regex apkPattern = new Regex("\"apk_version\"\\s*:\\s*\"(\\d+)\"");
        public static Regex resPattern = new Regex("\"res_version\"\\s*:\\s*\"(\\d+)\"");
        private GameContext ctx;
        private bool isResChangeName = false;
        /// <summary>
        /// Filled by parseResNameConfigText as two mirrored maps. Each line of the rename table
        /// adds one entry in each direction.
        /// </summary>
        public static Dictionary<string, string> dictOriginNameToTargetName = new Dictionary<string, string>();
        public static Dictionary<string, string> dictTargetNameToOriginName = new Dictionary<string, string>();
        private List<string> tipsList = new List<string>();
        System.Random random = new System.Random();
        /// <summary>
        /// Used as a plain-text test: launch config text without a GameName word field is treated
        /// as XOR-encoded.
        /// </summary>
        private Regex configPattern = new Regex("\"GameName\"\\s*:\\s*\"(\\w+)\"");
        /// <summary>
        /// Plain-text test for the rename table; content without this marker is XOR-decoded before
        /// its lines are split.
        /// </summary>
        private Regex resCfgPattern = new Regex("(GameName\\|xxwy\\|-)");
        /// <summary>
        /// Captures a map file name such as map3_12.png. getNewPhysicalPath and
        /// LoadAssetInCompressAB keep that name when they redirect a map path.
        /// </summary>
        private Regex mapCfgPattern = new Regex("(map\\d+_\\d+\\.(jpg|png))");
        #region 新热更下载方式 配置

        /// <summary>
        /// Parsed index. Its keys are MD5 of a resource path plus the key string. Each entry stores
        /// the archive name and the start and end offsets under hashed field names.
        /// </summary>
        JsonData resPathToABJsonData = null;
        /// <summary>
        /// Shared completion counter. The preload phase reuses it, and so do the must-have and
        /// other archive phases, each resetting it before starting.
        /// </summary>
        int cntLoadedAb = 0;
        int totalAb = 0;
        JsonData mustNeedAB;
        JsonData otherAB;
        /// <summary>
        /// Archive name to the whole archive's bytes. It is filled by the preload, the on-demand
        /// loads and the must-have loads. Every slicing method reads from it.
        /// </summary>
        public static Dictionary<string, byte[]> dictABToBytes = new Dictionary<string, byte[]>();
        bool isNeedDecompress = false;
        public bool IsNeedDecompress
        {
            get
            {
                return isNeedDecompress;
            }
        }

        /// <summary>
        /// The index's field names are MD5 hashes of a plain name plus the key string, so these
        /// lookups must hash the same way the index was built.
        /// </summary>
        readonly string PreLoadAB = CompressHelper.GetMd5String("PreLoadAB" + CompressHelper.GetKeyStr);
        readonly string LoadMustNeedAB = CompressHelper.GetMd5String("LoadMustNeedAB" + CompressHelper.GetKeyStr);
        readonly string OtherAB = CompressHelper.GetMd5String("OtherAB" + CompressHelper.GetKeyStr);

        readonly string abName = CompressHelper.GetMd5String("abName" + CompressHelper.GetKeyStr);
        readonly string startIndexContext = CompressHelper.GetMd5String("startIndexContext" + CompressHelper.GetKeyStr);
        readonly string endIndexContext = CompressHelper.GetMd5String("endIndexContext" + CompressHelper.GetKeyStr);

        #endregion

        /// <summary>
        /// Fixed table of alternate asset paths, consulted only when GameContext.IsVerifyForCS is
        /// set.
        /// </summary>
        private Dictionary<string, string> oldPhysicalPathToNewPhysicalPathDic = null;
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each old path can appear only once in this
        /// table.
        /// </summary>
        public CSPreLoadConfig()
        {
            // 文件夹中的物理路径---加密后的物理路径
            // 单纯修改文件夹名 
            oldPhysicalPathToNewPhysicalPathDic = new Dictionary<string, string>();
            oldPhysicalPathToNewPhysicalPathDic.Add("single$atlas$bigbg$windowbg1.png.single", "single$atlas$bigbg$vwindowbg1.png.single");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$loginxx_.folder", "textures$ui_pc$vloginxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$talkbubble_.folder", "textures$ui_pc$vtalkbubble_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$basexx_.folder", "textures$ui_pc$vbasexx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$chatxx_.folder", "textures$ui_pc$vchatxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$i18nxx_.folder", "textures$ui_pc$vi18nxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$mainuixx_.folder", "textures$ui_pc$vmainuixx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$teamquestxx_.folder", "textures$ui_pc$vteamquestxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$shopwindowxx_.folder", "textures$ui_pc$vshopwindowxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_pc$combat_.folder", "textures$ui_pc$vcombat_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("prefabs$ui_pc$mainui$petinfoarea.prefab.single", "prefabs$ui_pc$mainui$vpetinfoarea.prefab.single");
            oldPhysicalPathToNewPhysicalPathDic.Add("prefabs$ui_pc$mainui$roleinfoarea.prefab.single", "prefabs$ui_pc$mainui$vroleinfoarea.prefab.single");
            oldPhysicalPathToNewPhysicalPathDic.Add("prefabs$ui_pc$mainui$worldmaparea.prefab.single", "prefabs$ui_pc$mainui$vworldmaparea.prefab.single");

            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$loginxx_.folder", "textures$ui_ios$vloginxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$talkbubble_.folder", "textures$ui_ios$vtalkbubble_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$basexx_.folder", "textures$ui_ios$vbasexx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$chatxx_.folder", "textures$ui_ios$vchatxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$i18nxx_.folder", "textures$ui_ios$vi18nxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$mainuixx_.folder", "textures$ui_ios$vmainuixx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$teamquestxx_.folder", "textures$ui_ios$vteamquestxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$shopwindowxx_.folder", "textures$ui_ios$vshopwindowxx_.folder");
            oldPhysicalPathToNewPhysicalPathDic.Add("textures$ui_ios$combat_.folder", "textures$ui_ios$vcombat_.folder");
            ctx = GameContext.GetInstance();
        }
        #region 压缩文件

        /// <summary>
        /// Entry point of the chain. A failed or too-short index falls back to the plain launch
        /// config without setting isCompressAssets.
        /// </summary>
        public void DoLoadConfig()
        {
            LoadTask task = LoadTask.CreateTaskCalRoot(CompressHelper.enterStr, SuccessLoadZipCfg, FailureLoadZipCfg);
            ctx.LoaderManager.LoadFromStreaming(task);
        }

        void FailureLoadZipCfg(LoadTask obj)
        {
            obj.www.Dispose();
            NormalStartEnterFunc();
        }

        private void NormalStartEnterFunc()
        {
            LoadTask task = LoadTask.CreateTaskCalRoot(CompressHelper.normalConfigForStart, OnLoadingConfigLoaded, FailureCallback);
            task.GetLoadTaskWithBytesFromABCallback = GetBytesFromAB;
            ctx.LoaderManager.LoadFromStreaming(task);
        }

        private void SuccessLoadZipCfg(LoadTask task)
        {
            string configStr = task.www.text;
            // Content under 10 characters, such as an empty file, is taken to mean there is no
            // index.
            if (configStr.Length < 10)
            {
                NormalStartEnterFunc();
            }
            else
            {
                isCompressAssets = true;
                // The hashed list names appear in plain index text. If neither is found, the bytes
                // are treated as XOR-encoded and decoded before parsing.
                if (!configStr.Contains(PreLoadAB) && !configStr.Contains(OtherAB))
                {
                    configStr = DeCode(task.www.bytes, CompressHelper.GetKeyStr);
                }
                resPathToABJsonData = JsonMapper.ToObject(configStr);

                JsonData preLoadList = resPathToABJsonData[PreLoadAB];
                mustNeedAB = resPathToABJsonData[LoadMustNeedAB];
                otherAB = resPathToABJsonData[OtherAB];
                cntLoadedAb = 0;
                // totalAb is the count that OnPreLoadABDone waits for. Failed loads count
                // too, so one failed archive does not stop NormalStartEnterFunc; an empty list goes
                // on at once.
                totalAb = preLoadList.Count;
                for (int i = 0; i < totalAb; i++)
                {
                    JsonData jd = preLoadList[i];
                    LoadTask abTask = LoadTask.CreateTaskCalRoot(jd.ToString(), SuccLoad_ab, FailureLoad_ab);
                    ctx.LoaderManager.LoadFromStreaming(abTask);
                }
                if (totalAb == 0)
                {
                    NormalStartEnterFunc();
                }
            }
            // The www is released only after configStr and the lists have been read from it.
            task.www.Dispose();
        }
        private void FailureLoad_ab(LoadTask obj)
        {
            obj.www.Dispose();
            OnPreLoadABDone();
        }

        private void SuccLoad_ab(LoadTask obj)
        {
            // The bytes are keyed by the task path. CheckNeedLoadCompressAB later looks them up by
            // the archive name stored in each index entry.
            dictABToBytes[obj.path] = obj.www.bytes;
            obj.www.Dispose();
            OnPreLoadABDone();
        }
        private void OnPreLoadABDone()
        {
            ++cntLoadedAb;
            // The plain launch config is loaded only after every preload archive has loaded into
            // dictABToBytes or failed, because that config may itself be served out of those
            // archives through GetBytesFromAB.
            if (cntLoadedAb >= totalAb)
            {

                if (ctx.IsDebug)
                    Debug.Log("包体 基础ab 加载完成 cnt = " + cntLoadedAb + ", ctx.LocalResPath = " + ctx.LocalResPath);

                NormalStartEnterFunc();
            }
        }
        private void FailureCallback(LoadTask obj)
        {
            // A failed launch config is only disposed. On this path parseLoadingConfigText never
            // runs, so InitCompleted is not scheduled.
            obj.www.Dispose();
        }
        private void GetBytesFromAB(LoadTask task)
        {
            // A null slice means the file was not in an archive. Nothing is parsed here, and the
            // loader's normal completion is left to call OnLoadingConfigLoaded.
            if (task.bytesFromAB != null)
            {
                string configTxt = System.Text.Encoding.UTF8.GetString(task.bytesFromAB);
                if (ctx.IsDebug) Debug.Log("awy0 == " + configTxt);
                parseLoadingConfigText(configTxt, task.bytesFromAB);
            }
        }

        /// <summary>
        /// 加载压缩包内的文件
        /// </summary>
        public void LoadFileInCompressAB(LoadTask obj)
        {
            if (isCompressAssets)
            {
                // Index lookup key: MD5 of the requested path followed by the key string, matching
                // how the index keys were built.
                string path = CompressHelper.GetMd5String(obj.path + CompressHelper.GetKeyStr);
                if (resPathToABJsonData.Keys.Contains(path))
                {
                    JsonData jd = resPathToABJsonData[path];
                    byte[] bytes = null;
                    string pathTmp = string.Empty;
                    // pathTmp receives the archive name either way. It is used only when that
                    // archive is not yet cached.
                    bool needLoad = CheckNeedLoadCompressAB(obj.path, out bytes, out pathTmp);

                    if (!needLoad)
                    {
                        // Offsets are end-exclusive. For example, start 100 and end 160 with a
                        // header of length H give a 60+H byte result: the header goes to [0,H) and
                        // archive bytes 100 to 159 go to [H,H+60).
                        int startIndex = int.Parse(jd[startIndexContext].ToString());
                        int endIndex = int.Parse(jd[endIndexContext].ToString());
                        int deHeadLen = 0;
                        int j = 0;
                        if (CompressHelper.IsNeedDealHead(obj.path))
                        {
                            deHeadLen += CompressHelper.unityHeadBytes.Length;
                            j = deHeadLen;
                        }
                        byte[] result = new byte[endIndex - startIndex + deHeadLen];
                        if (CompressHelper.IsNeedDealHead(obj.path))
                        {
                            Array.Copy(CompressHelper.unityHeadBytes, 0, result, 0, CompressHelper.unityHeadBytes.Length);
                        }
                        int i = startIndex;
                        while (i < endIndex)
                        {
                            result[j] = bytes[i];
                            ++i;
                            ++j;
                        }

                        obj.bytesFromAB = result;
                        if (obj.GetLoadTaskWithBytesFromABCallback != null)
                        {
                            obj.GetLoadTaskWithBytesFromABCallback(obj);
                        }
                    }
                    else
                    {
                        // The archive is fetched first. SuccLoad_ab_ForTargetPath caches it and
                        // calls this method again, which then takes the cached branch.
                        LoadCompressAB(obj, pathTmp);
                    }
                }
                else
                {
                    // A path missing from the index gets a null slice through the same callback,
                    // so the caller can fall back to its normal load.
                    if (obj.GetLoadTaskWithBytesFromABCallback != null)
                    {
                        obj.bytesFromAB = null;
                        obj.GetLoadTaskWithBytesFromABCallback(obj);
                    }
                }
            }
            else
            {
                if (obj.GetLoadTaskWithBytesFromABCallback != null)
                {
                    obj.bytesFromAB = null;
                    obj.GetLoadTaskWithBytesFromABCallback(obj);
                }
            }
        }

        private void LoadCompressAB(LoadTask obj, string pathTmp)
        {
            LoadTask task = LoadTask.CreateTaskCalRoot(pathTmp, SuccLoad_ab_ForTargetPath, FailureLoad_ab_ForTargetPath);
            task.targetLoadTask = obj;
            ctx.LoaderManager.LoadFromStreaming(task);
        }

        /// <summary>
        /// If the archive fetch fails, the waiting file task gets a null slice through its own
        /// callback.
        /// </summary>
        private void FailureLoad_ab_ForTargetPath(LoadTask obj)
        {
            obj.www.Dispose();
            if (obj.targetLoadTask != null && obj.targetLoadTask.GetLoadTaskWithBytesFromABCallback != null)
            {
                obj.targetLoadTask.bytesFromAB = null;
                obj.targetLoadTask.GetLoadTaskWithBytesFromABCallback(obj.targetLoadTask);
            }
        }

        private void SuccLoad_ab_ForTargetPath(LoadTask obj)
        {
            dictABToBytes[obj.path] = obj.www.bytes;
            obj.www.Dispose();
            LoadFileInCompressAB(obj.targetLoadTask);
        }


        /// <summary>
        /// 获取修改文件夹名的路径
        /// </summary>
        /// <param name="physicalPath"></param>
        /// <returns></returns>
        public string getNewPhysicalPath(string physicalPath)
        {
            // The redirect applies only when IsVerifyForCS is set and the assets are not compressed.
            // LoadAssetInCompressAB performs the same remapping itself for the compressed case.
            if (GameContext.IsVerifyForCS && !isCompressAssets)
            {
                if (oldPhysicalPathToNewPhysicalPathDic.ContainsKey(physicalPath))
                {
                    physicalPath = oldPhysicalPathToNewPhysicalPathDic[physicalPath];
                }
                else if (physicalPath.Contains("$maps$"))
                {
                    if (physicalPath.Contains("$minimaps$"))
                    {
                        physicalPath = string.Format("textures$maps$minimaps${0}.jpg.single", 99999);
                    }
                    else
                    {
                        string mapFileName = mapCfgPattern.Match(physicalPath).Groups[1].ToString().Replace(".png", ".jpg");
                        physicalPath = string.Format("textures$maps${0}${1}.single", 99999, mapFileName);
                    }
                }
                else if (physicalPath.Contains("$combatmap$"))
                {
                    physicalPath = string.Format("single$atlas$combatmap${0}.jpg.single", 99999);
                }
            }
            return physicalPath;
        }

        /// <summary>
        /// 加载压缩包内的文件
        /// </summary>
        public void LoadAssetInCompressAB(LoadAsset loadAsset, Action<LoadAsset> CallBack)
        {
            // Same slicing as LoadFileInCompressAB, but on a LoadAsset with an explicit callback.
            // Under IsVerifyForCS the physical path is remapped first, and the remapped path is
            // then used both for the index lookup and for the header test.
            if (isCompressAssets)
            {
                string physicalPath = loadAsset.physicalPath;
                if (GameContext.IsVerifyForCS)
                {
                    if (oldPhysicalPathToNewPhysicalPathDic.ContainsKey(physicalPath))
                    {
                        // A table entry whose target is empty leaves the path unchanged.
                        if (!oldPhysicalPathToNewPhysicalPathDic[physicalPath].Equals(string.Empty))
                        {
                            physicalPath = oldPhysicalPathToNewPhysicalPathDic[physicalPath];
                        }
                    }
                    else if (physicalPath.Contains("$maps$"))
                    {
                        if (physicalPath.Contains("$minimaps$"))
                        {
                            physicalPath = string.Format("textures$maps$minimaps${0}.jpg.single", 99999);
                        }
                        else
                        {
                            string mapFileName = mapCfgPattern.Match(physicalPath).Groups[1].ToString().Replace(".png", ".jpg");
                            physicalPath = string.Format("textures$maps${0}${1}.single", 99999, mapFileName);
                        }
                    }
                    else if (physicalPath.Contains("$combatmap$"))
                    {
                        physicalPath = string.Format("single$atlas$combatmap${0}.jpg.single", 99999);
                    }
                }
                string path = CompressHelper.GetMd5String(physicalPath + CompressHelper.GetKeyStr);
                if (resPathToABJsonData.Keys.Contains(path))
                {
                    JsonData jd = resPathToABJsonData[path];
                    byte[] bytes = null;
                    string pathTmp;
                    bool needLoad = CheckNeedLoadCompressAB(physicalPath, out bytes, out pathTmp);

                    if (!needLoad)
                    {
                        int startIndex = int.Parse(jd[startIndexContext].ToString());
                        int endIndex = int.Parse(jd[endIndexContext].ToString());
                        int deHeadLen = 0;
                        int j = 0;
                        if (CompressHelper.IsNeedDealHead(physicalPath))
                        {
                            deHeadLen += CompressHelper.unityHeadBytes.Length;
                            j = deHeadLen;
                        }
                        byte[] result = new byte[endIndex - startIndex + deHeadLen];
                        if (CompressHelper.IsNeedDealHead(physicalPath))
                        {
                            Array.Copy(CompressHelper.unityHeadBytes, 0, result, 0, CompressHelper.unityHeadBytes.Length);
                        }
                        int i = startIndex;
                        while (i < endIndex)
                        {
                            result[j] = bytes[i];
                            ++i;
                            ++j;
                        }

                        loadAsset.bytesFromAB = result;
                        if (CallBack != null)
                        {
                            CallBack(loadAsset);
                        }
                    }
                    else
                    {
                        // The callback travels on the archive task as GetBytesFromABCallback.
                        // SuccLoad_ab_ForPhysicalPath passes it back into this method once the
                        // archive is cached.
                        LoadCompressAB(loadAsset, pathTmp, CallBack);
                    }
                }
                else
                {
                    if (CallBack != null)
                    {
                        loadAsset.bytesFromAB = null;
                        CallBack(loadAsset);
                    }
                }
            }
            else
            {
                if (CallBack != null)
                {
                    loadAsset.bytesFromAB = null;
                    CallBack(loadAsset);
                }
            }
        }


        private void LoadCompressAB(LoadAsset loadAsset, string pathTmp, Action<LoadAsset> CallBack)
        {
            LoadTask task = LoadTask.CreateTaskCalRoot(pathTmp, SuccLoad_ab_ForPhysicalPath, FailureLoad_ab_ForPhysicalPath);
            task.targetLoadAsset = loadAsset;
            task.GetBytesFromABCallback = CallBack;
            ctx.LoaderManager.LoadFromStreaming(task);
        }

        private void FailureLoad_ab_ForPhysicalPath(LoadTask obj)
        {
            obj.www.Dispose();
            if (obj.GetBytesFromABCallback != null)
            {
                obj.targetLoadAsset.bytesFromAB = null;
                obj.GetBytesFromABCallback(obj.targetLoadAsset);
            }
        }

        private void SuccLoad_ab_ForPhysicalPath(LoadTask obj)
        {
            dictABToBytes[obj.path] = obj.www.bytes;
            obj.www.Dispose();
            LoadAssetInCompressAB(obj.targetLoadAsset, obj.GetBytesFromABCallback);
        }


        /// <summary>
        /// Synchronous version. It never starts a load: it returns null when assets are not packed,
        /// when the path is not in the index, or when its archive is not yet in dictABToBytes.
        /// </summary>
        public byte[] GetBytesFromCompressAB(string physicalMapPath)
        {
            if (isCompressAssets)
            {
                string path = CompressHelper.GetMd5String(physicalMapPath + CompressHelper.GetKeyStr);
                if (resPathToABJsonData.Keys.Contains(path))
                {
                    JsonData jd = resPathToABJsonData[path];
                    byte[] bytes = null;
                    string pathTmp = string.Empty;
                    bool needLoad = CheckNeedLoadCompressAB(physicalMapPath, out bytes, out pathTmp);

                    if (!needLoad)
                    {
                        int startIndex = int.Parse(jd[startIndexContext].ToString());
                        int endIndex = int.Parse(jd[endIndexContext].ToString());
                        int deHeadLen = 0;
                        int j = 0;
                        if (CompressHelper.IsNeedDealHead(physicalMapPath))
                        {
                            deHeadLen += CompressHelper.unityHeadBytes.Length;
                            j = deHeadLen;
                        }
                        byte[] result = new byte[endIndex - startIndex + deHeadLen];
                        if (CompressHelper.IsNeedDealHead(physicalMapPath))
                        {
                            Array.Copy(CompressHelper.unityHeadBytes, 0, result, 0, CompressHelper.unityHeadBytes.Length);
                        }
                        int i = startIndex;
                        while (i < endIndex)
                        {
                            result[j] = bytes[i];
                            ++i;
                            ++j;
                        }

                        return result;
                    }
                }
            }
            return null;
        }


        #endregion



        /// <summary>
        /// The www is disposed and cleared once its text and bytes have been parsed.
        /// </summary>
        private void OnLoadingConfigLoaded(LoadTask task)
        {
            string configTxt = task.www.text;
            parseLoadingConfigText(configTxt, task.www.bytes);
            task.www.Dispose();
            task.www = null;
        }

        private void parseLoadingConfigText(string configTxt, byte[] bytes)
        {
            // A bare [] is accepted as a plain empty list and is not decoded.
            if (!configPattern.IsMatch(configTxt) && !configTxt.Equals("[]"))
            {
                configTxt = DeCode(bytes, CompressHelper.GetKeyStr);
            }
            JsonData jsonData = JsonMapper.ToObject(configTxt);
            int jdCount = jsonData.Count;
            string resChangeName = "0";
            // The root is expected to be an array of objects; non-object elements are skipped.
            // Unknown keys are ignored, and a key repeated in a later element overwrites the
            // earlier value.
            for (int i = 0; i < jdCount; i++)
            {
                JsonData jd = jsonData[i];
                if (jd.IsObject)
                {
                    foreach (String key in jd.Keys)
                    {
                        if (key.Equals("Version"))
                        {
                            if (jd[key].IsString)
                            {
                                CSVersion.Version = jd[key].ToString();
                            }
                        }
                        else if (key.Equals("GameName"))
                        {
                            if (jd[key].IsString)
                            {
                                CSVersion.GameName = jd[key].ToString();
                            }
                        }
                        else if (key.Equals("GameNameTxt"))
                        {
                            if (jd[key].IsString)
                            {
                                CSVersion.GameNameTxt = jd[key].ToString();
                            }
                        }
                        else if (key.Equals("InfoData"))
                        {
                            ctx.InfoData = JsonMapper.ToJson(jd[key]);
                        }
                        else if (key.Equals("OtherInfoData"))
                        {
                            ctx.OtherInfoData = JsonMapper.ToJson(jd[key]);
                        }
                        else if (key.Equals("IsChangeResName"))
                        {
                            if (jd[key].IsString)
                            {
                                resChangeName = jd[key].ToString();
                            }
                        }
                        else if (key.Equals("PlatFormInfoData"))
                        {
                            ctx.PlatFormInfoData = JsonMapper.ToJson(jd[key]);
                            initChange_rhInfoToOldInfo(jd[key]);
                        }
                        else if (key.Equals("IsDebug"))
                        {
                            if (jd[key].IsString)
                            {
                                // Only the exact string 1 turns debug logging on; any other string
                                // turns it off.
                                ctx.IsDebug = jd[key].ToString().Equals("1");
                            }
                        }
                        else if (key.Equals("LocalPlatformChannleId"))
                        {
                            string id = jd[key].ToString();
                            ctx.LocalPlatformChannleId = id;

                        }
                        else if (key.Equals("TestEndTime"))
                        {
                            // The value is read as seconds since the Unix epoch and compared with
                            // the current time rounded to whole seconds. A later end time sets
                            // CheckVerify to true, marks the remote data as initialised and turns
                            // hotswap off. double.Parse throws on text that is not a number.
                            string times = jd[key].ToString();
                            ctx.EndTimeOfVerify = double.Parse(times);
                            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                            double t = Convert.ToInt64(ts.TotalSeconds);
                            if (ctx.EndTimeOfVerify > t)
                            {
                                ctx.CheckVerify = "true";
                                ctx.isInitRemoteData = true;
                                ctx.NeedHotswap = false;
                            }

                        }
                    }
                }
            }
            // Called after every key has been applied, so channel setup sees the final InfoData
            // and platform maps.
            ctx.InitChannleInfo();
            if (resChangeName.Equals("1"))
            {
                // The rename table is read through LoadFile rather than LoadFromStreaming, and it
                // has no failure callback.
                LoadTask task = LoadTask.CreateTaskCalRoot(CompressHelper.projectionConfigForResName, OnResNameConfigLoaded, null);
                task.GetLoadTaskWithBytesFromABCallback = GetBytesFromABForResNameConfig;
                ctx.LoaderManager.LoadFile(task);
            }
            else
            {
                OnLoadingLocalAssetConfigLoaded();
            }
        }

        private void GetBytesFromABForResNameConfig(LoadTask task)
        {
            if (task.bytesFromAB != null)
            {
                string content = System.Text.Encoding.UTF8.GetString(task.bytesFromAB);
                parseResNameConfigText(content, task.bytesFromAB);
            }
        }

        private void OnResNameConfigLoaded(LoadTask task)
        {
            WWW www = task.www;
            var content = www.text;
            parseResNameConfigText(content, www.bytes);

            www.Dispose();
            www = null;
        }

        private void parseResNameConfigText(string content, byte[] bytes)
        {
            if (!resCfgPattern.IsMatch(content))
            {
                content = DeCode(bytes, CompressHelper.GetKeyStr);
            }
            // Each line is expected to be name|origin|folder. With folder set to -, origin maps to
            // name; otherwise it maps to folder/name. For example, a1|ui/login|pk maps ui/login to
            // pk/a1. Lines of one character or less, and lines without exactly three fields, are
            // skipped.
            string[] lines = content.Split('\n');
            foreach (string line in lines)
            {
                if (line != null && line.Length > 1)
                {
                    string[] perLine = line.Trim().Split('|');
                    if (perLine.Length != 3)
                    {
                        continue;
                    }
                    if (perLine[2].Equals("-"))
                    {
                        dictOriginNameToTargetName[perLine[1]] = perLine[0];
                        dictTargetNameToOriginName[perLine[0]] = perLine[1];
                    }
                    else
                    {
                        string targetName = string.Format("{0}/{1}", perLine[2], perLine[0]);
                        dictOriginNameToTargetName[perLine[1]] = targetName;
                        dictTargetNameToOriginName[targetName] = perLine[1];
                    }
                }
            }

            OnLoadingLocalAssetConfigLoaded();
        }

        /// <summary>
        /// Copies the PlatFormId, PlatFormName and SubPlatFormId sub-objects into the matching
        /// GameContext dictionaries, turning each value into a string. Non-object values are
        /// ignored.
        /// </summary>
        private void initChange_rhInfoToOldInfo(JsonData jsonData)
        {
            if (jsonData.IsObject)
            {
                foreach (String key in jsonData.Keys)
                {
                    if (key.Equals("PlatFormId"))
                    {
                        JsonData subJD = jsonData[key];
                        if (subJD.IsObject)
                        {
                            foreach (String rhPlatformId in subJD.Keys)
                            {
                                ctx.rhPlatformIdToOldPlatformIdDic[rhPlatformId] = subJD[rhPlatformId].ToString();
                            }
                        }
                    }
                    else if (key.Equals("PlatFormName"))
                    {
                        JsonData subJD = jsonData[key];
                        if (subJD.IsObject)
                        {
                            foreach (String rhPlatformId in subJD.Keys)
                            {
                                ctx.rhPlatformNameToOldPlatformNameDic[rhPlatformId] = subJD[rhPlatformId].ToString();
                            }
                        }
                    }
                    else if (key.Equals("SubPlatFormId"))
                    {
                        JsonData subJD = jsonData[key];
                        if (subJD.IsObject)
                        {
                            foreach (String rhPlatformId in subJD.Keys)
                            {
                                ctx.rhSubPlatformIdToOldSubPlatformIdDic[rhPlatformId] = subJD[rhPlatformId].ToString();
                            }
                        }
                    }
                }
            }
        }

        private void OnLoadingLocalAssetConfigLoaded()
        {
            if (InitCompleted != null)
            {
                if (ctx.IsDebug) Debug.Log("--------OnLoadingLocalAssetConfigLoaded-------");
                // InitCompleted is deferred to the next frame rather than called from inside the
                // load callback.
                ctx.InvokeNextFrame(InitCompleted);
            }
        }

        private string GetRoot(string file)
        {
            string root = null;
            if (File.Exists(ctx.LocalResPath + "/" + file))
            {
                root = "file:///" + ctx.LocalResPath;
                return root;
            }
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.OSXPlayer:
                    root = "file:///" + Application.streamingAssetsPath;
                    break;
                case RuntimePlatform.Android:
                    root = Application.streamingAssetsPath;
                    break;
                case RuntimePlatform.OSXEditor:
                    root = "file:///" + Application.streamingAssetsPath;
                    if (ctx.Editor)
                        root = "file:///" + ctx.EditorResPath;
                    break;
                default:
                    if (ctx.Editor)
                        root = "file:///" + ctx.EditorResPath;
                    else
                        root = Application.streamingAssetsPath;
                    break;
            }
            return root;
        }

        /// <summary>
        /// Callers must check that the index contains the path first, because the entry is read
        /// without a check. It returns false with the cached archive bytes, or true when the
        /// archive still has to be loaded.
        /// </summary>
        public bool CheckNeedLoadCompressAB(string file, out byte[] bytes, out string abNameTmp)
        {
            string path = CompressHelper.GetMd5String(file + CompressHelper.GetKeyStr);
            JsonData jd = resPathToABJsonData[path];
            abNameTmp = jd[abName].ToString();
            if (dictABToBytes.ContainsKey(jd[abName].ToString()))
            {
                bytes = dictABToBytes[jd[abName].ToString()];
                return false;
            }
            else
            {
                bytes = null;
                return true;
            }
        }

        #region 载入 unity内置资源

        /// <summary>
        /// The must-have archives are always requested. The other archives are skipped under
        /// IsVerifyForCS.
        /// </summary>
        public void LoadAB()
        {
            LoadMustNeedABFunc();
            if (!GameContext.IsVerifyForCS)
                LoadOtherAB();
        }

        public void LoadMustNeedABFunc()
        {
            if (isCompressAssets)
            {
                // The probe result is stored so that LoadOtherAB, which runs right after this
                // method, reuses the same decision.
                isNeedDecompress = CheckNeedDeCompress();
                // Under IsVerifyForCS the must-have archives are only cached in memory, never
                // unpacked. Otherwise they load only when the probe files are missing.
                if (GameContext.IsVerifyForCS || isNeedDecompress)
                {
                    cntLoadedAb = 0;
                    totalAb = mustNeedAB.Count;
                    for (int i = 0; i < totalAb; i++)
                    {
                        JsonData jd = mustNeedAB[i];
                        LoadTask abTask = LoadTask.CreateTaskCalRoot(jd.ToString(), SuccLoad_MustAB, FailureLoad_MustAB);
                        ctx.LoaderManager.LoadFromStreaming(abTask);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the second archive list only when the probe files were missing. It shares the
        /// must-have callbacks and resets the shared counter.
        /// </summary>
        public void LoadOtherAB()
        {
            if (isCompressAssets)
            {
                if (isNeedDecompress)
                {
                    cntLoadedAb = 0;
                    totalAb = otherAB.Count;
                    for (int i = 0; i < totalAb; i++)
                    {
                        JsonData jd = otherAB[i];
                        LoadTask abTask = LoadTask.CreateTaskCalRoot(jd.ToString(), SuccLoad_MustAB, FailureLoad_MustAB);
                        ctx.LoaderManager.LoadFromStreaming(abTask);
                    }
                }
            }
        }
        /// <summary>
        /// A failed archive is logged in debug builds and disposed.
        /// </summary>
        private void FailureLoad_MustAB(LoadTask obj)
        {
            if (ctx.IsDebug) Debug.LogError("加载AB出错， path = " + obj.root + "/" + obj.path);
            obj.www.Dispose();
        }

        /// <summary>
        /// 检查玩家的机器是否存在加密文件
        /// 只要有一个文件没有找到就说明玩家机器不存在加密文件
        /// </summary>
        /// <returns></returns>
        private bool CheckNeedDeCompress()
        {
            // Checks the five fixed probe names in order and stops at the first one missing from
            // LocalResPath.
            bool isNeedDecompressTmp = false;
            List<string> abpath = new List<string>();
            abpath.Add("10000.map");
            abpath.Add("10001.map");
            abpath.Add("10002.map");
            abpath.Add("10003.map");
            abpath.Add("10004.map");
            foreach (string p in abpath)
            {
                string pathTmp = ctx.LocalResPath + "/" + p;
                if (!System.IO.File.Exists(pathTmp))
                {
                    isNeedDecompressTmp = true;
                    break;
                }
            }
            return isNeedDecompressTmp;
        }

        private void SuccLoad_MustAB(LoadTask obj)
        {
            dictABToBytes[obj.path] = obj.www.bytes;
            // Under IsVerifyForCS the archive is only cached and counted at once. Otherwise it is
            // unpacked into LocalResPath, and it is counted when the unpack callback runs.
            if (GameContext.IsVerifyForCS)
            {
                SucceDeCompressOtherCallback();
            }
            else if (isNeedDecompress)
            {
                CompressHelper.DeCompressFromByte(ctx.LocalResPath, obj.www.bytes, SucceDeCompressOtherCallback);
            }
            obj.www.Dispose();
        }

        /// <summary>
        /// Counts one finished archive; reaching totalAb only produces a debug log.
        /// </summary>
        private void SucceDeCompressOtherCallback()
        {
            ++cntLoadedAb;
            if (cntLoadedAb >= totalAb)
            {
                if (ctx.IsDebug)
                    Debug.Log("包体 其他ab 加载完成 cnt = " + cntLoadedAb + ", ctx.LocalResPath = " + ctx.LocalResPath);
            }
        }

        #endregion

        /// <summary>
        /// Repeating-key XOR. Byte i is combined with key byte i mod key length; for example, with
        /// a 3-byte key, content bytes 3 and 4 reuse key bytes 0 and 1. The result is read as
        /// UTF-8, and empty content gives an empty string.
        /// </summary>
        public static string DeCode(byte[] content, string secretKey)
        {
            int contentLen = content.Length;
            byte[] secretKeyBytes = System.Text.Encoding.UTF8.GetBytes(secretKey);
            int keyBytesLen = secretKeyBytes.Length;
            byte[] resultBytes = new byte[contentLen];
            int i;
            for (i = 0; i < contentLen; i++)
            {
                resultBytes[i] = (byte)(content[i] ^ secretKeyBytes[i % keyBytesLen]);
            }
            return System.Text.Encoding.UTF8.GetString(resultBytes);
        }

        /// <summary>
        /// Percent-encodes every UTF-8 byte, including letters, as two lowercase hex digits. For
        /// example, A becomes %41 and é becomes %c3%a9. Null or empty input returns an empty
        /// string.
        /// </summary>
        public static string UrlEncode(string str)
        {
            if (str == null || str.Length == 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            byte[] utf8CodeArr = System.Text.Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < utf8CodeArr.Length; i++)
            {
                sb.Append("%" + Convert.ToString(utf8CodeArr[i], 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }
    }

}
