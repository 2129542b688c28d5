/*
 * Loads, looks up and reference-counts game assets, and records which assets were requested so
 * they can be grouped into sub-packages. A logical path is resolved through AssetRecord into a
 * list of physical paths, the last of which is treated as the asset itself; loads go through the
 * shared AssetLoader and loaded objects are read from, and counted in, AssetPool. GetAssetRecord
 * fills AssetRecord via AssetRecord.Initialize, which every path-based lookup here reads
 * afterwards. _loader is assigned only in the private constructor, so GetInstance must run once
 * before GetAssetRecord's loader branch or any Load call. subpackRes gathers include lines per
 * category into static strings, which PrintSubPack writes out as a text file.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using SLua;
using System.IO;
using Game.Logic;

namespace Game.Asset
{
    /// <summary>
    /// SLua exposes this class to Lua; members marked DoNotToLua are left out of the binding.
    /// </summary>
    [CustomLuaClass]

   
    public class AssetManager
    {

        public const string ASSET_RECORD_NAME = "_resources.asset";

        /// <summary>
        /// Static but set from the constructor, so it stays null until the singleton has been
        /// created.
        /// </summary>
        static AssetLoader _loader;

        private AssetManager()
        {
            _loader = AssetLoader.GetInstance();
        }

        private static AssetManager instance = null;

        public static string ASSET_ROOT_PATH = string.Empty;

        public static bool Editor = false;

        public static string LocalResPath = null;
        public static string EditorResPath = null;

        /// <summary>
        /// Only keys matter here: values are always true, and AddLocalAsset fills it while
        /// ExistLocalGameAsset reads it.
        /// </summary>
        public static Dictionary<string, bool> LocalAssetDict = new Dictionary<string, bool>();

        /// <summary>
        /// -----------------subpack 资源加载归类相关-------------------
        /// </summary>
        private static Dictionary<string, bool> hasPrintPath = new Dictionary<string, bool>();
        /// <summary>
        /// Each of these accumulates one include line per recorded path for its category, ready for
        /// PrintSubPack to write out.
        /// </summary>
        private static string subpack_str_Effect_Prefab = string.Empty;
        private static string subpack_str_Prefabs_UI = string.Empty;
        private static string subpack_str_Textures_UI = string.Empty;
        private static string subpack_str_Single_Atlas_BigBg = string.Empty;
        private static string subpack_str_Single_Atlas_BigNum = string.Empty;
        private static string subpack_str_Unit_Role = string.Empty;
        private static string subpack_str_Textures_BigBgPref = string.Empty;
        private static string subpack_str_Textures_Icon = string.Empty;
        private static string subpack_str_Unit_Npc = string.Empty;
        private static string subpack_str_Unit_Wing = string.Empty;
        private static string subpack_str_Unit_Ride = string.Empty;


        public static AssetManager GetInstance()
        {
            if (instance == null)
            {
                instance = new AssetManager();
            }

            return instance;
        }

        /// <summary>
        /// If the record file is missing locally and compressed assets are enabled, the record is
        /// read from the compressed pack and the callback runs before this method returns; if those
        /// bytes are null, neither the record is initialized nor the callback invoked. Otherwise
        /// the loader loads the record and calls back with it.
        /// </summary>
        public static void GetAssetRecord(string physicalPath, System.Action callback)
        {
            bool isExist = false;
            // The file check uses GameContext's LocalResPath, not this class's static LocalResPath
            // field.
            string fullpath = GameContext.GetInstance().LocalResPath + "/" + physicalPath;
            if (File.Exists(fullpath))
            {
                isExist = true;
            }
            if (CSPreLoadConfig.isCompressAssets && !isExist)
            {
                byte[] bytes =  GameContext.GetInstance().PreLoadConfig.GetBytesFromCompressAB(physicalPath);
                if(bytes != null)
                {
                    AssetBundle bundle = AssetBundle.LoadFromMemory(bytes);
                    AssetRecordScriptableObject obj = AssetPool.GetMainObject(bundle) as AssetRecordScriptableObject;
                    // Unloading with false frees the bundle container but keeps objects already
                    // loaded from it, so obj stays usable after this line.
                    bundle.Unload(false);
                    OnAssetRecordLoaded(obj);
                    callback();
                }
            }
            else
            {
                 _loader.LoadAssetRecord(physicalPath, (AssetRecordScriptableObject obj) =>
                {
                    OnAssetRecordLoaded(obj);
                    callback();
                });
            }
           
           
        }

        private static void OnAssetRecordLoaded(AssetRecordScriptableObject obj)
        {
            AssetRecord.Initialize(obj);
        }


        /// <summary>
        /// The callback receives null when the path is not in AssetRecord, because Load reports
        /// unknown paths that way.
        /// </summary>
        public static void GetGameObject(string path, int holdTime, System.Action<UnityEngine.Object> callback, int priority = 5, int loadMode = 1)
        {
            Load(path, holdTime, (UnityEngine.Object obj) =>
            {
                OnGameObjectLoaded(path, obj, callback);
            }, priority, loadMode);
        }

        private static void OnGameObjectLoaded(string path, UnityEngine.Object obj, System.Action<UnityEngine.Object> callback)
        {
            callback(obj);
        }

        /// <summary>
        /// Counts one reference for path and attaches a new AssetAutoReleaser holding it; each call
        /// adds another component, even to the same GameObject.
        /// </summary>
        public static void AddAssetAutoReleaser(GameObject go, string path)
        {
            AssetPool.IncreaseReferenceCount(path);
            AssetAutoReleaser autoReleaser = go.AddComponent<AssetAutoReleaser>();
            autoReleaser.Add(path);
        }

        /// <summary>
        /// 获取相关的所有实际资源路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] GetDependentPhysicalPaths(string path)
        {
            return AssetRecord.Instance.GetDependentPhysicalPaths(path);
        }


        /// <summary>
        /// Same route as GetGameObject: Load resolves the dependencies and the callback gets the
        /// loaded object or null.
        /// </summary>
        public static void GetObject(string path, int holdTime, System.Action<UnityEngine.Object> callback, int priority = 5, int loadMode = 1)
        {

            Load(path, holdTime, (UnityEngine.Object obj) =>
            {
                callback(obj);
            }, priority, loadMode);
        }



        /// <summary>
        /// The callback is handed the requested path, not the object, and it is called even when
        /// the load yielded null.
        /// </summary>
        public static void GetAsset(string path, int holdTime, System.Action<string> callback, int priority = 5, int loadMode = 1)
        {
            Load(path, holdTime, (UnityEngine.Object obj) =>
            {
                callback(path);
            }, priority, loadMode);
        }

        /// <summary>
        /// 外部调用，获取Object，不用戴GameObject
        /// 不推荐外部调用
        /// </summary>
        /// <param name="logicPath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static UnityEngine.Object GetSubObject(string logicPath, string name)
        {
            // The last entry of the dependency list is taken as the asset's own physical path; an
            // empty list would throw here.
            string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(logicPath);
            string physicalPath = paths[paths.Length - 1];
            List<UnityEngine.Object> objList = GetObjectListByPhysicalPath(physicalPath);
            UnityEngine.Object result = null;
            for (int i = 0; i < objList.Count; i++)
            {
                UnityEngine.Object obj = objList[i];
                // Example: if the pool holds a Texture2D named "icon" and then a Sprite named
                // "icon", the Sprite is returned at once; with only the Texture2D, the last name
                // match is returned after the loop.
                if (obj.name == name)
                {
                    /// 只有找到一个Sprite的时候立即返回result
                    /// 若遍历完也没有找到，则仍返回result
                    result = obj;
                    if (result is UnityEngine.Sprite)
                    {
                        return result;
                    }
                }
            }
            return result;
        }

        public static bool ExistLocalGameAsset(string physicalPath)
        {
            // Null is rejected here because Dictionary.ContainsKey throws on a null key.
            if (physicalPath == null)
            {
                return false;
            }
            if (LocalAssetDict.ContainsKey(physicalPath))
            {
                return true;
            } else
            {
                return false;
            }
        }


       
        /// <summary>
        /// Reads the pool directly by key, without going through AssetRecord and without loading
        /// anything.
        /// </summary>
        public static UnityEngine.Object GetUIAssemblyObject(string objKey)
        {
            return AssetPool.GetObject(objKey);
        }

        /// <summary>
        /// 外部调用，获取Object，不用戴GameObject
        /// 不推荐外部调用
        /// </summary>
        /// <param name="physicalPath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static UnityEngine.Object GetSubObjectByPhysicalPath(string physicalPath, string name)
        {
            // Unlike GetSubObject, the first name match is returned whatever its type.
            List<UnityEngine.Object> objList = GetObjectListByPhysicalPath(physicalPath);
            for (int i = 0; i < objList.Count; i++)
            {
                UnityEngine.Object obj = objList[i];
                if (obj.name == name)
                {
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Names come back in pool order, duplicates included; the asset must already be in the
        /// pool for the list to hold anything.
        /// </summary>
        public static List<string> GetSubObjectNames(string logicPath)
        {
            string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(logicPath);
            string physicalPath = paths[paths.Length - 1];
            List<UnityEngine.Object> objList = GetObjectListByPhysicalPath(physicalPath);
            List<string> names = new List<string>();
            for(int i = 0; i < objList.Count; i++)
            {
                UnityEngine.Object obj = objList[i];
                names.Add(obj.name);
            }
            return names;
        }

        /// <summary>
        /// Only checks the pool; it does not load the asset.
        /// </summary>
        public static bool PoolHasAssetByLogicPath(string logicPath)
        {
            string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(logicPath);
            string physicalPath = paths[paths.Length - 1];
            return AssetPool.HasAsset(physicalPath);
        }

        public static bool PoolHasAssetByPhysicalPath(string physicalPath)
        {
            return AssetPool.HasAsset(physicalPath);
        }

        [DoNotToLua]
        public static void PrintSubPack()
        {
            // Removing "StreamingAssets" points at the parent folder, e.g.
            // ".../Assets/StreamingAssets" becomes ".../Assets/", so the file is written as
            // ".../Assets/subpack.txt".
            string sAPath = UnityEngine.Application.streamingAssetsPath.Replace("StreamingAssets", string.Empty);
            StringBuilder sb = new StringBuilder();
            // Each category gets a heading line, its collected include lines and a blank line.
            sb.AppendLine("------------subpack_str_Effect_Prefab------------");
            sb.AppendLine(subpack_str_Effect_Prefab);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Prefabs_UI------------");
            sb.AppendLine(subpack_str_Prefabs_UI);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Textures_UI------------");
            sb.AppendLine(subpack_str_Textures_UI);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Single_Atlas_BigBg------------");
            sb.AppendLine(subpack_str_Single_Atlas_BigBg);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Single_Atlas_BigNum------------");
            sb.AppendLine(subpack_str_Single_Atlas_BigNum);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Unit_Role------------");
            sb.AppendLine(subpack_str_Unit_Role);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Textures_BigBgPref------------");
            sb.AppendLine(subpack_str_Textures_BigBgPref);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Textures_Icon------------");
            sb.AppendLine(subpack_str_Textures_Icon);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Unit_Npc------------");
            sb.AppendLine(subpack_str_Unit_Npc);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Unit_Wing------------");
            sb.AppendLine(subpack_str_Unit_Wing);
            sb.AppendLine();
            sb.AppendLine("------------subpack_str_Unit_Ride------------");
            sb.AppendLine(subpack_str_Unit_Ride);
            sb.AppendLine();
            global::UtilsIO.WriteAllText(sAPath + "subpack.txt", sb.ToString());
        }

        [DoNotToLua]
        public static void subpackRes(string path)
        {
            // A path is marked in hasPrintPath by the first block whose marker it contains, and
            // every later block then skips it, so a path matching several markers lands only in
            // the earliest category. Effect, Textures/UI, BigBgPref and Atlas entries keep just
            // the file name: "Effect/Prefab/fx/b.prefab" gives include file="b.prefab".
            if (path.Contains("Effect/Prefab") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string[] array = path.Split(new char[] { '/' });
                subpack_str_Effect_Prefab += "<include file=\"" + array[array.Length - 1] + "\"/>\n";
            }
            if (path.Contains("Prefabs/UI") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                // Prefix-stripping categories keep the subfolders: "Prefabs/UI/main/a.prefab"
                // gives include file="main/a.prefab".
                string temp = path.Replace("Prefabs/UI/", string.Empty);
                subpack_str_Prefabs_UI += "<include file=\"" + temp + "\"/>\n";
            }
            if (path.Contains("Textures/UI") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string[] array = path.Split(new char[] { '/' });
                subpack_str_Textures_UI += "<include file=\"" + array[array.Length - 1] + "\"/>\n";
            }
            if (path.Contains("Textures/BigBgPref") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string[] array = path.Split(new char[] { '/' });
                subpack_str_Textures_BigBgPref += "<include file=\"" + array[array.Length - 1] + "\"/>\n";
            }
            if (path.Contains("Single/Atlas/BigBg") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string[] array = path.Split(new char[] { '/' });
                subpack_str_Single_Atlas_BigBg += "<include file=\"" + array[array.Length - 1] + "\"/>\n";
            }
            if (path.Contains("Single/Atlas/BigNum") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string[] array = path.Split(new char[] { '/' });
                subpack_str_Single_Atlas_BigNum += "<include file=\"" + array[array.Length - 1] + "\"/>\n";
            }
            if (path.Contains("Unit/Role") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                // Clip paths are still marked as seen, so they are left out of this category and
                // of every later one too.
                if (!path.Contains("/Clips/") && !path.Contains("/HeadClips/"))
                {
                    string temp = path.Replace("Unit/Role/", string.Empty);
                    subpack_str_Unit_Role += "<include file=\"" + temp + "\"/>\n";
                }
            }
            if (path.Contains("Textures/Icon") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                // Paths under a Single folder are marked but not listed, which also keeps them out
                // of the Npc, Wing and Ride blocks below.
                if (!path.Contains("/Single/"))
                {
                    string temp = path.Replace("Textures/Icon/", string.Empty);
                    subpack_str_Textures_Icon += "<include file=\"" + temp + "\"/>\n";
                }
            }
            if (path.Contains("Unit/Npc") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string temp = path.Replace("Unit/Npc/", string.Empty);
                subpack_str_Unit_Npc += "<include file=\"" + temp + "\"/>\n";
            }
            if (path.Contains("Unit/Wing") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string temp = path.Replace("Unit/Wing/", string.Empty);
                subpack_str_Unit_Wing += "<include file=\"" + temp + "\"/>\n";
            }
            if (path.Contains("Unit/Ride") && !hasPrintPath.ContainsKey(path))
            {
                hasPrintPath[path] = true;
                string temp = path.Replace("Unit/Ride/", string.Empty);
                subpack_str_Unit_Ride += "<include file=\"" + temp + "\"/>\n";
            }
        }

        #region 加载逻辑
        /// <summary>
        /// Unknown paths call back with null before this method returns; known paths hand the full
        /// dependency list to the loader together with holdTime and loadMode.
        /// </summary>
        private static void Load(string path, int holdTime, Action<UnityEngine.Object> callback, int priority, int loadMode = 1)
        {
            if (AssetRecord.Instance.HasAsset(path))
            {
                string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(path);
                _loader.Load(paths, holdTime, callback, loadMode);
            }
            else
            {
                callback(null);
            }

        }
        #endregion
        #region Assembly 加载的时候不在AssetRecord中，所以不能通过索引的方式进行
        /// <summary>
        /// Assembly objects are fetched from the pool by key, since the region note says they are
        /// not indexed in AssetRecord.
        /// </summary>
        internal static UnityEngine.Object GetAssemblyObject(string objKey)
        {
            return AssetPool.GetObject(objKey);
        }

        /// <summary>
        /// Thin public wrapper over GetAssemblyShader, which reads the shader straight from the
        /// pool.
        /// </summary>
        public static UnityEngine.Shader GetShader(string fileName , string shaderName)
        {
            return GetAssemblyShader(fileName, shaderName);
        }

        internal static Shader GetAssemblyShader(string fileName, string shaderName)
        {
            return AssetPool.GetShader(fileName, shaderName);
        }
        #endregion

        /// <summary>
        /// Sets a static on AssetLoader, so the new interval applies to every asset the loader
        /// handles, not just later loads.
        /// </summary>
        public static void ChangeDeleteAssetInterval(int interval)
        {
            AssetLoader.DELETE_ASSET_INTERVAL = interval;
        }
        //释放的时候都不会销毁这里的资源
        public static void DontDestroy(List<string> pathList)
        {
            // An empty list changes nothing; each path's memory strategy is changed in
            // AssetRecord.
            for (int i = 0; i < pathList.Count; i++)
            {
                AssetRecord.Instance.ChangeMemoryStrategy(pathList[i], AssetMemoryStrategy.DontDestroy);
            }
        }

        /// <summary>
        /// 释放回调中获得的对象
        /// </summary>
        /// <param name="path"></param>
        public static void Release(string path)
        {
            // Pairs with IncreaseReferenceCount and AddAssetAutoReleaser; each earlier increase
            // for the path should be matched by one call here.
            AssetPool.DecreaseReferenceCount(path);
        }

        /// <summary>
        /// 通过物理路径获得资源中的所有Object
        /// </summary>
        /// <param name="physicalPath"></param>
        /// <returns></returns>
        public static List<UnityEngine.Object> GetObjectListByPhysicalPath(string physicalPath)
        {
            return AssetPool.GetObjectListByPhysicalPath(physicalPath);
        }
        /// <summary>
        /// Resolves the logical path the same way as GetSubObject, then returns the pool's objects
        /// for the last physical path.
        /// </summary>
        public static List<UnityEngine.Object> GetObjectListByLogicPath(string logicPath)
        {
            string[] paths = AssetRecord.Instance.GetDependentPhysicalPaths(logicPath);
            string physicalPath = paths[paths.Length - 1];
            return AssetPool.GetObjectListByPhysicalPath(physicalPath);
        }

        /// <summary>
        /// 通过物理路径Release
        /// </summary>
        /// <param name="physicalPath"></param>
        public static void ReleaseByPhysicalPath(string physicalPath)
        {
            // Decrements by physical path, for callers that hold a physical path rather than a
            // logical one.
            AssetPool.DecreaseReferenceCountByPhysicalPath(physicalPath);
        }

        /// <summary>
        /// 版本更新的时候调用，清除引用为0的资源
        /// 会调用Unity的卸载方法。
        /// </summary>
        public static void UnloadUnusedAssets(bool callResourcesUnload = false)
        {
            // The pool purge runs first, so objects it has just dropped are already unreferenced
            // when Unity's sweep below runs.
            AssetPool.DeleteZeroReferencedAsset(true);

            if (callResourcesUnload)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Public pass-through for callers, including Lua, that manage counts by hand instead of
        /// through AssetAutoReleaser.
        /// </summary>
        public static void IncreaseReferenceCount(string path)
        {
            AssetPool.IncreaseReferenceCount(path);
        }

        public static void DecreaseReferenceCount(string path)
        {
            AssetPool.DecreaseReferenceCount(path);
        }


        #region Debug相关
        /// <summary>
        /// 为了debug显示
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetAssetDict()
        {
            // Returns whatever AssetPool returns; meant for debug display of the pool's contents.
            return AssetPool.GetAssetDict();
        }

        /// <summary>
        /// Paths the pool currently holds with zero references, i.e. the ones the next purge in
        /// UnloadUnusedAssets would target.
        /// </summary>
        public static HashSet<string> GetZeroReferenceAssetSet()
        {
            return AssetPool.GetZeroReferenceAssetSet();
        }

        public static Dictionary<string, int> GetAssetReferenceCountDict()
        {
            return AssetPool.GetAssetReferenceCountDict();
        }

        public static void AddLocalAsset(string path)
        {
            // Adding a path twice is ignored; a null path would throw in the dictionary.
            if (!LocalAssetDict.ContainsKey(path))
            {
                LocalAssetDict.Add(path, true);
            }
           
        }

        #endregion

    }
}
