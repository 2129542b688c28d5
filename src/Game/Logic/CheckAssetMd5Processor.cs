/*
 * Checks local asset files against the MD5 values in a version manifest and downloads each
 * mismatched file again, one at a time. The constructor copies the keys of the given dictionary as
 * the list of local assets, and Deal starts a run guarded by a static flag that every instance
 * shares. ReadLocalAssetMd5 hashes the files and queues mismatches, and DownloadAsset takes the
 * queue head, with DownloadCompleted or DownloadFail calling it again. When the queue is empty the
 * flag is cleared and the callback gets "success".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Game.Logic
{
    public class CheckAssetMd5Processor
    {
        List<string> localAssetList = new List<string>();
        List<VersionAsset> md5DiffAssetList = new List<VersionAsset>();
        Action<string> completedAction;
        Thread readThread;

        VersionReader versionReader;
        /// <summary>
        /// Static, so a second processor's Deal reports "isRuning" while any run is active; it is
        /// cleared only in DownloadAsset once the queue is empty.
        /// </summary>
        static bool isRuning;

        public CheckAssetMd5Processor(Action<string> completedAction, Dictionary<string, bool> dict, VersionReader versionReader)
        {
            this.completedAction = completedAction;
            if (dict != null)
            {
                foreach (var item in dict.Keys)
                {
                    localAssetList.Add(item);
                }
            }
            this.versionReader = versionReader;
        }

        public void Deal()
        {
            if (isRuning)
            {
                completedAction("isRuning");
                return;
            }
            isRuning = true;
            // Calling ReadLocalAssetMd5 directly would skip this guard and leave the flag unset.
            ReadLocalAssetMd5();
        }

        public void ReadLocalAssetMd5()
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            GameContext ctx = GameContext.GetInstance();
            foreach (var item in localAssetList)
            {
                if (versionReader.dict.ContainsKey(item))
                {
                    // Only keys present in the manifest and ending in "single" or "folder" are
                    // hashed; other local assets are never checked.
                    if (item.EndsWith("single") || item.EndsWith("folder"))
                    {
                        VersionAsset versionAsset = versionReader.dict[item];
                        byte[] bytes = md5.ComputeHash(File.ReadAllBytes(ctx.LocalResPath + "/" + item));
                        // The 16-byte digest is Base64-encoded, so the manifest's Md5 must be in
                        // Base64, not hex, for the comparison to match.
                        string md5Act = Convert.ToBase64String(bytes);
                        if (!md5Act.Equals(versionAsset.Md5))
                        {
                            md5DiffAssetList.Add(versionAsset);
                            Log.Error("本地md5错误：" + item);
                        }
                    }
                }
            }
            md5.Dispose();

            DownloadAsset();
        }

        public void DownloadAsset()
        {
            if (md5DiffAssetList.Count > 0)
            {
                // Downloads always take the head of the queue, which DownloadCompleted removes, so
                // files are fetched strictly one after another.
                string path = md5DiffAssetList[0].Path;
                VersionAsset versionAsset = versionReader.dict[path];
                // With PatchVersion 3 and path ui/a.single, the address ends in /3/ui/a.single
                // under PatchPath.
                string fileDownloadURL = GameContext.GetInstance().PatchPath+"/"+ versionAsset.PatchVersion + "/" + path;
                RequestInfo requestInfo = new RequestInfo();
                requestInfo.useRandom = false;
                requestInfo.path = fileDownloadURL;
                // The manifest key goes in args; DownloadCompleted treats its target argument as
                // that key.
                requestInfo.args = path;
                requestInfo.succeCallback = DownloadCompleted;
                requestInfo.failCallback = DownloadFail;
                requestInfo.alertTxt = string.Empty;
                requestInfo.tryCount = 3;
                HttpRequest httpRequest = new HttpRequest(requestInfo);
                httpRequest.Download();
            }
            else
            {
                isRuning = false;
                completedAction("success");
            }
        }

        public void DownloadCompleted(UnityEngine.WWW www, string target)
        {
            VersionAsset versionAsset = versionReader.dict[target];
            if (versionAsset != null)
            {
                string localFile = GameContext.GetInstance().LocalResPath + "/" + target;
                // Overwrites the mismatched local file with the downloaded bytes.
                File.WriteAllBytes(localFile, www.bytes);
                www.Dispose();
                md5DiffAssetList.Remove(versionAsset); 
                DownloadAsset();
            }
            else
            {
                Log.Error("CheckAssetMd5Processor找不到源下载资源:" + target);
                DownloadAsset();
            }
        }

        private void DownloadFail(string msg)
        {
            Log.Error("下载CheckAssetMd5Processor下载失败:" + msg);
            // Nothing is removed on failure, so the delayed DownloadAsset retries the same head
            // entry, and the run stays marked as active until the download succeeds.
            CSTimerManager.GetInstance().AddTimerTask(new TimerTask(1000*10,DownloadAsset));
        }
    }
}
