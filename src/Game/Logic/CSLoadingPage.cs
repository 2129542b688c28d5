/*
 * Builds and runs the loading screen. LoadPage starts a chain of asynchronous loads through
 * ctx.LoaderManager, and each step can finish in one of two ways: a WWW completion callback or a
 * bytes-from-bundle callback. Either way leads into the same next step. The order is prefab, then
 * background, then the tips text, then the logo sprite, then the login background sprite, and each
 * load is started only from the previous step's callback. Once the background is set, the panel is
 * shown without its bar and InitCompleted is scheduled for the next frame; after that, callers
 * drive the screen through Progress, Show and Hide.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Game.Logic
{
    public class CSLoadingPage
    {
        /// <summary>
        /// Scheduled through ctx.InvokeNextFrame each time DoShowBarAndDoNext runs. It must be
        /// assigned before the background finishes loading, or nothing is scheduled.
        /// </summary>
        public Action InitCompleted;

        private GameContext ctx;

        /// <summary>
        /// Filled by InitLoadingPageTips from the tips JSON. Entries are only appended, never
        /// cleared, and one entry is picked at random for MSG2.
        /// </summary>
        private readonly List<string> tipsList = new List<string>();
        private readonly System.Random random = new System.Random();

        private string prefabPath = "single$startpage$startpagex.prefab.single";
        /// <summary>
        /// bgPath and loginPath are the preferred forms. Their Jpg counterparts are used only when
        /// File.Exists finds nothing at the formatted preferred path. Each {0} is filled with
        /// ctx.GameName.
        /// </summary>
        private string bgPath = "single$atlas$startpage$loading_page_bg_{0}.jpg.single";
        private string bgJpgPath = "loading_page_bg_{0}.jpg";
        private string loginPath = "single$atlas$startpage$loading_page_bg1_{0}.jpg.single";
        private string loginJpgPath = "loading_page_bg1_{0}.jpg";
        private string logoPngPath = "I18NLogo_{0}.png";

        private Dictionary<string, bool> LocalAssetDict = new Dictionary<string, bool>();

        public CSLoadingPage()
        {
            this.ctx = GameContext.GetInstance();
        }

        /// <summary>
        /// Null until InitLoadingPage has instantiated the prefab.
        /// </summary>
        public GameObject Panel
        {
            get { return this.panel; }
        }

        /// <summary>
        /// Entry point of the load chain. Success goes to OnPrefabLoaded or
        /// GetBytesFromABForPrefab, and both continue with LoadLoadingBG.
        /// </summary>
        public void LoadPage()
        {
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(prefabPath, OnPrefabLoaded, LoadPrefabFailureCallback);
            loadTask.GetLoadTaskWithBytesFromABCallback = this.GetBytesFromABForPrefab;
            this.ctx.LoaderManager.LoadFile(loadTask);
        }

        void LoadPrefabFailureCallback(LoadTask obj)
        {
            obj.www.Dispose();
        }

        /// <summary>
        /// If bytesFromAB is null nothing happens, and the chain does not continue from this
        /// callback.
        /// </summary>
        void GetBytesFromABForPrefab(LoadTask task)
        {
            if (task.bytesFromAB != null)
            {
                AssetBundle bundle = AssetBundle.LoadFromMemory(task.bytesFromAB);
                UnityEngine.Object[] objs = bundle.LoadAllAssets();
                // Unload(false) keeps the assets the panel was instantiated from, so it has to
                // come after InitLoadingPage.
                this.InitLoadingPage(objs);
                // As in OnPrefabLoaded, Unload(false) keeps the assets the panel was made from.
                bundle.Unload(false);
                this.LoadLoadingBG();
            }
        }

        void OnPrefabLoaded(LoadTask task)
        {
            WWW www = task.www;

            UnityEngine.Object[] objs = www.assetBundle.LoadAllAssets();
            this.InitLoadingPage(objs);

            www.assetBundle.Unload(false);
            www.Dispose();
            www = null;

            this.LoadLoadingBG();
        }

        void LoadLogo()
        {
            string url = string.Format(this.logoPngPath, ctx.GameName);
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(url,
                this.OnLogoSpriteLoaded, null);
            loadTask.GetLoadTaskWithBytesFromABCallback = this.GetBytesFromABForLogo;
            this.ctx.LoaderManager.LoadFile(loadTask);
        }

        /// <summary>
        /// The constructor size is only a starting value, because LoadImage resizes the texture to
        /// the decoded image. The sprite covers the full texture with a centred pivot, and the
        /// chain then moves on to the login background.
        /// </summary>
        void GetBytesFromABForLogo(LoadTask task)
        {
            if (task.bytesFromAB != null)
            {
                Texture2D texture = new Texture2D(464, 184);
                texture.LoadImage(task.bytesFromAB);
                this.logoSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                this.InitLoadLogin();
            }
        }

        /// <summary>
        /// Assumes objs[0] is the page prefab. The instance is parented to ctx.BaseCanvas and kept
        /// inactive until Show activates it.
        /// </summary>
        void InitLoadingPage(UnityEngine.Object[] objs)
        {
            this.panel = Utils.Instantiate("StartPage", objs[0] as GameObject, this.ctx.BaseCanvas);

            this.progressBar = this.panel.transform.Find("ProgressBar").GetComponent<Slider>();
            this.msg = this.panel.transform.Find("MSG").GetComponent<Text>();
            this.msg2 = this.panel.transform.Find("MSG2").GetComponent<Text>();//tips 文字

            this.progressBar.value = 0;
            this.panel.SetActive(false);
            this.msg.text = string.Empty;

            // For each of the four elements, the designed anchoredPosition is saved first and then
            // replaced with a fixed alternate position. CheckVerifyState later chooses which of
            // the two sets stays.
            this.StartPageAreaRect = this.panel.transform.Find("StartPageArea").GetComponent<RectTransform>();
            this.StartPageAreaPos = this.StartPageAreaRect.anchoredPosition;
            this.StartPageAreaRect.anchoredPosition = new Vector2(-1, -56f);

            this.ProgressBarRect = this.panel.transform.Find("ProgressBar").GetComponent<RectTransform>();
            this.ProgressBarPos = this.ProgressBarRect.anchoredPosition;
            this.ProgressBarRect.anchoredPosition = new Vector2(-1, -87f);

            this.MSGRect = this.panel.transform.Find("MSG").GetComponent<RectTransform>();
            this.MSGPos = this.MSGRect.anchoredPosition;
            this.MSGRect.anchoredPosition = new Vector2(-1, -80f);

            this.MSG2Rect = this.panel.transform.Find("MSG2").GetComponent<RectTransform>();
            this.MSG2Pos = this.MSG2Rect.anchoredPosition;
            this.MSG2Rect.anchoredPosition = new Vector2(-1, -40f);
        }

        void OnLogoSpriteLoaded(LoadTask task)
        {
            WWW www = task.www;
            Texture2D texture = www.texture;
            this.logoSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            www.Dispose();
            this.InitLoadLogin();
        }

        /// <summary>
        /// Last load of the chain. Its callbacks only store loginSprite and start nothing further.
        /// </summary>
        void InitLoadLogin()
        {
            string url = string.Format(this.loginPath, ctx.GameName);
            if (!File.Exists(url))
            {
                url = string.Format(this.loginJpgPath, ctx.GameName);
            }
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(url,
                this.OnLoginLoaded, null);
            loadTask.GetLoadTaskWithBytesFromABCallback = this.GetBytesFromABForLoginBg;
            this.ctx.LoaderManager.LoadFile(loadTask);
        }

        void GetBytesFromABForLoginBg(LoadTask task)
        {
            if (task.bytesFromAB != null)
            {
                Texture2D texture = new Texture2D(1280, 720);
                texture.LoadImage(task.bytesFromAB);
                this.loginSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        void OnLoginLoaded(LoadTask task)
        {
            WWW www = task.www;

            string localPath = string.Format(this.loginPath, ctx.GameName);
            if (File.Exists(localPath))
            {
                UnityEngine.Object[] objs = www.assetBundle.LoadAllAssets();
                // Tries the last asset first, then the first. For example, a bundle yielding
                // [Texture2D, Sprite] gives the Sprite. If neither is a Sprite, loginSprite ends
                // up null.
                Sprite sprite = objs[objs.Length - 1] as Sprite;
                if (sprite == null)
                {
                    sprite = objs[0] as Sprite;
                }

                this.loginSprite = sprite;
            }
            else
            {
                Texture2D texture = www.texture;
                this.loginSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }

            www.Dispose();
        }

        /// <summary>
        /// Same preferred-or-jpg choice as InitLoadLogin. Here a failure callback is registered,
        /// which disposes the WWW and ends the chain.
        /// </summary>
        void LoadLoadingBG()
        {
            string url = string.Format(this.bgPath, ctx.GameName);
            if (!File.Exists(url))
            {
                url = string.Format(this.bgJpgPath, ctx.GameName);
            }
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(url,
                this.OnBgLoaded, this.LoadLoadingBgFailureCallback);
            loadTask.GetLoadTaskWithBytesFromABCallback = this.GetBytesFromABForLoadingBg;
            this.ctx.LoaderManager.LoadFile(loadTask);
        }

        void LoadLoadingBgFailureCallback(LoadTask obj)
        {
            obj.www.Dispose();
        }

        void GetBytesFromABForLoadingBg(LoadTask task)
        {
            if (task.bytesFromAB != null)
            {
                Texture2D texture = new Texture2D(1280, 720);
                texture.LoadImage(task.bytesFromAB);
                this.InitLoadingBg(texture);
                this.DoShowBarAndDoNext();
            }
        }

        /// <summary>
        /// Uses the same File.Exists test as LoadLoadingBG to decide between bundle assets and a
        /// plain texture.
        /// </summary>
        void OnBgLoaded(LoadTask task)
        {
            WWW www = task.www;

            string localPath = string.Format(this.bgPath, ctx.GameName);
            if (File.Exists(localPath))
            {
                UnityEngine.Object[] objs = www.assetBundle.LoadAllAssets();
                // Same last-then-first lookup as in OnLoginLoaded. A null result leaves the
                // LoadingBg Image without a sprite.
                Sprite sprite = objs[objs.Length - 1] as Sprite;
                if (sprite == null)
                {
                    sprite = objs[0] as Sprite;
                }

                this.panel.transform.Find("LoadingBg").GetComponent<Image>().sprite = sprite;
            }
            else
            {
                Texture2D texture = www.texture;
                this.InitLoadingBg(texture);
            }

            www.Dispose();
            www = null;
            // Runs after the WWW is disposed, so the next steps do not depend on it.
            this.DoShowBarAndDoNext();
        }

        /// <summary>
        /// SetBar shows the panel with its progress bar and messages hidden. The logo slot is
        /// switched off, and the tips load is started.
        /// </summary>
        void DoShowBarAndDoNext()
        {
            this.SetBar();
            if (this.InitCompleted != null)
            {
                // Deferred by one frame, so InitCompleted runs after the panel has been activated
                // in this frame.
                this.ctx.InvokeNextFrame(this.InitCompleted);
            }
            this.panel.transform.Find("GameLogo").gameObject.SetActive(false);
            // Fixed tip text shown until InitLoadingPageTips replaces it from the tips file.
            this.msg2.text = "各大职业各具特色，帅哥？萌妹？性别随你选。";
            //tips
            string url = "single$txt$loading_tips_config.txt.single";
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(url,
                this.OnMsgDataLoaded, null);
            loadTask.GetLoadTaskWithBytesFromABCallback = this.GetBytesFromABForTips;
            this.ctx.LoaderManager.LoadFile(loadTask);
        }

        /// <summary>
        /// 获取提示文字资源
        /// </summary>
        /// <param name="task"></param>
        void GetBytesFromABForTips(LoadTask task)
        {
            // The bytes-path counterpart of OnMsgDataLoaded. Both fill the tips and then call
            // LoadLogo.
            if (task.bytesFromAB != null)
            {
                AssetBundle bundle = AssetBundle.LoadFromMemory(task.bytesFromAB);
                UnityEngine.Object[] objs = bundle.LoadAllAssets();
                this.InitLoadingPageTips(objs);
                // Unload(true) also destroys the loaded TextAsset. This is fine here because
                // InitLoadingPageTips has already copied its text into tipsList.
                bundle.Unload(true);
                this.LoadLogo();
            }
        }

        /// <summary>
        /// Wraps the whole texture in a sprite with a centred pivot and puts it on the LoadingBg
        /// Image.
        /// </summary>
        void InitLoadingBg(Texture2D texture)
        {
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            this.panel.transform.Find("LoadingBg").GetComponent<Image>().sprite = sprite;
        }


        void OnLogoLoaded(LoadTask task)
        {
            WWW www = task.www;

            UnityEngine.Object[] objs = www.assetBundle.LoadAllAssets();

            GameObject logoObj = Utils.Instantiate("logoObj", objs[0] as GameObject, this.panel.transform.Find("GameLogo").gameObject);
            RectTransform rectT = logoObj.GetComponent<RectTransform>();
            rectT.anchorMin = new Vector2(0, 1);
            rectT.anchorMax = new Vector2(0, 1);
            rectT.anchoredPosition = Vector2.zero;
            rectT.localScale = new Vector3(1, 1, 1);
            this.panel.transform.Find("GameLogo").gameObject.SetActive(true);

            www.assetBundle.Unload(false);
            www.Dispose();
            www = null;
            this.msg2.text = "五大职业各具特色，帅哥？萌妹？性别随你选。";
            //tips
            string url = "single$txt$loading_tips_config.txt.single";
            LoadTask loadTask = LoadTask.CreateTaskCalRoot(url,
                this.OnMsgDataLoaded, null);
            this.ctx.LoaderManager.LoadFile(loadTask);
        }

        /// <summary>
        /// WWW-path counterpart of GetBytesFromABForTips. The bundle is unloaded with its assets
        /// once the strings have been copied out.
        /// </summary>
        void OnMsgDataLoaded(LoadTask task)
        {
            UnityEngine.Object[] objs = task.www.assetBundle.LoadAllAssets();
            this.InitLoadingPageTips(objs);
            task.www.assetBundle.Unload(true);
            task.www.Dispose();
            this.LoadLogo();
        }

        /// <summary>
        /// Expects objs[0] to be a TextAsset holding a JSON array, and takes each element's
        /// ToString. With three entries, random.Next(3) returns 0, 1 or 2. An empty array leaves
        /// the current MSG2 text unchanged.
        /// </summary>
        void InitLoadingPageTips(UnityEngine.Object[] mObj)
        {
            string json = (mObj[0] as TextAsset).text;
            JsonData jd = JsonMapper.ToObject(json);
            int length = jd.Count;
            for (int i = 0; i < length; i++)
            {
                JsonData item = jd[i];
                tipsList.Add(item.ToString());
            }
            if (tipsList.Count > 0)
            {
                int index = random.Next(tipsList.Count);
                this.msg2.text = tipsList[index];
            }
        }

        /// <summary>
        /// Calls Show with empty text, which hides the bar and messages but activates the panel.
        /// Does nothing while there is no panel.
        /// </summary>
        void SetBar()
        {
            if (this.panel != null)
            {
                this.Show(string.Empty);
            }
        }

        /// <summary>
        /// Ignored until InitLoadingPage has set msg. Each call also gives CheckVerifyState a
        /// chance to settle the layout.
        /// </summary>
        public void Progress(string text, float progress)
        {
            if (this.msg != null)
            {
                this.msg.text = text;
                this.progressBar.value = progress;
                this.CheckVerifyState();
            }
        }
        /// 进度条专用方法
        public void Progress(float progress)
        {
            // Updates only the slider and leaves the MSG text unchanged.
            if (this.progressBar != null)
            {
                this.progressBar.value = progress;
                this.CheckVerifyState();
            }
        }

        /// <summary>
        /// 隐藏loading界面的方法
        /// </summary>
        public void Hide()
        {
            // Deactivates only the panel. Child visibility and the bar value stay as they are for
            // the next Show.
            if (this.panel != null)
            {
                this.panel.SetActive(false);
            }
        }

        /// <summary>
        /// Runs its body at most once. It waits until ctx.isInitRemoteData is true, and until then
        /// every call is a no-op. When CheckVerify equals "true", the fixed alternate positions set
        /// in InitLoadingPage are applied again. Otherwise the saved designed positions are
        /// restored.
        /// </summary>
        void CheckVerifyState() {
            if (ctx.isInitRemoteData && !this.isInit)
            {
                this.isInit = true;
                if (ctx.CheckVerify == "true")
                {
                    this.StartPageAreaRect.anchoredPosition = new Vector2(-1, -56f);
                    this.ProgressBarRect.anchoredPosition = new Vector2(-1, -87f);
                    this.MSGRect.anchoredPosition = new Vector2(-1, -80f);
                    this.MSG2Rect.anchoredPosition = new Vector2(-1, -40f);
                }
                else
                {
                    this.StartPageAreaRect.anchoredPosition = this.StartPageAreaPos;
                    this.ProgressBarRect.anchoredPosition = this.ProgressBarPos;
                    this.MSGRect.anchoredPosition = this.MSGPos;
                    this.MSG2Rect.anchoredPosition = this.MSG2Pos;
                }
            }
        }

        public void Show(string text = "")
        {
            // Text that is null, empty or whitespace counts as empty. Nonblank text shows the bar
            // reset to 0 along with both messages; empty text hides all four elements.
            if (text != null && text.Trim().Length > 0)
            {
                this.panel.transform.Find("ProgressBar").gameObject.SetActive(true);
                this.panel.transform.Find("ProgressBar").GetComponent<Slider>().value = 0;
                this.panel.transform.Find("StartPageArea").gameObject.SetActive(true);
                this.panel.transform.Find("MSG").gameObject.SetActive(true);
                this.panel.transform.Find("MSG2").gameObject.SetActive(true);
                this.msg.text = text;
            }
            else
            {
                this.panel.transform.Find("ProgressBar").gameObject.SetActive(false);
                this.panel.transform.Find("StartPageArea").gameObject.SetActive(false);
                this.panel.transform.Find("MSG").gameObject.SetActive(false);
                this.panel.transform.Find("MSG2").gameObject.SetActive(false);
            }
            
            // Checked before activation, so a layout change made here happens before the panel
            // becomes visible.
            this.CheckVerifyState();

            this.panel.SetActive(true);
        }

        #region private

        /// <summary>
        /// Set by CheckVerifyState the first time remote data is ready, so the layout is chosen
        /// only once.
        /// </summary>
        private bool isInit = false;

        private GameObject panel;

        private Vector2 StartPageAreaPos;
        private RectTransform StartPageAreaRect;
        private Slider progressBar;
        private Vector2 ProgressBarPos;
        private RectTransform ProgressBarRect;
        private Text msg;
        private Vector2 MSGPos;
        private RectTransform MSGRect;
        private Text msg2;
        private Vector2 MSG2Pos;
        private RectTransform MSG2Rect;

        /// <summary>
        /// Filled late in the chain, by the logo and login callbacks. Both stay null until those
        /// loads complete.
        /// </summary>
        public Sprite loginSprite;
        public Sprite logoSprite;



        #endregion
    }
}
