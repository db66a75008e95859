using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LuaFramework;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 游戏更新
/// 适用于热更新 下载文件
/// </summary>
public sealed class AppUpdateAndDownloader: MonoBehaviour
{
    private static AppUpdateAndDownloader m_instance;

    /// <summary>
    /// 下载进度 progress: 0-1
    /// </summary>
    public System.Action<float> OnProgress;
    /// <summary>
    /// 下载完成 app: app名字
    /// </summary>
    public System.Action<string> OnComplete;
    /// <summary>
    /// 下载失败 app: app名字
    /// </summary>
    public System.Action<string> OnFail;
    /// <summary>
    /// 不需要资源更新
    /// </summary>
    public System.Action OnNoUpdate;


    private RemoteConfig _currRemote;
    private ConfigUrls _currUrls;

    private const string MAINAPP = "mainapp";
    private string _currentSonApp;
    private int _failCount;
    private UnityWebRequest _request;
    private BaseDownloader _downloader;
    private bool _isDownloading;
    private bool _isError;
    private string _zipMeta;
    private int _total;
    private FileStream _fs;

    [System.Serializable]
    private class RemoteConfig
    {
        public ConfigUrls[] urls;
        public ConfigUrls[] test_urls;
    }
    [System.Serializable]
    private class ConfigUrls
    {
        public string url;
        public string slash;
        public string suffix;

        public ConfigUrls() { }
        public ConfigUrls(string url, string slash, string suffix)
        {
            this.url = url;
            this.slash = slash;
            this.suffix = suffix;
        }
    }
    public static AppUpdateAndDownloader Instance
    {
        get
        {
            if (m_instance == null)
            {
                GameObject go = new GameObject();
                m_instance = go.AddComponent<AppUpdateAndDownloader>();
            }

            return m_instance;
        }
    }
    public static bool IsInited()
    {
        return m_instance != null;
    }
    private void Awake()
    {
        if (m_instance != null)
        {
            GameObject.Destroy(this.gameObject);
        }
        else
        {
            m_instance = this;

            name = "[AppUpdateAndDownloader]";
            DontDestroyOnLoad(this.gameObject);

            _currentVersion = 1;
            _currRemote = new RemoteConfig();
            ConfigUrls[] urls;
            if (PluginManager.Instance.internalSDk.isInCN())
            {
                urls = new ConfigUrls[] { new ConfigUrls("http://res-cn.example/", "/", string.Empty) };
            }
            else
            {
                urls = new ConfigUrls[] { new ConfigUrls("http://res-global.example/", "/", string.Empty) };
            }
             
            _currRemote.test_urls = urls;
            _currRemote.urls = urls;
            _currUrls = _currRemote.test_urls[0];
        }
    }

    private void Start()
    {
        
    }

    private string EncodeURL(string url)
    {
        url = url.Replace("//", "/");
        if (!_currUrls.slash.Equals("/"))
        {
            return url.Replace("/", _currUrls.slash);
        }
        return url;
    }
    private static bool IsInsideFolder(string path, string baseFolder)
    {
        try
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
        }
        catch (System.Exception)
        {
            return false;
        }
    }
    private StringBuilder WebURL = new StringBuilder();

    private int _currentVersion = 1;
    string GetResRootPath(int version)
    {
        WebURL.Length = 0;
        string platformPath = Application.platform == RuntimePlatform.Android ? "android/" : "ios/";
        WebURL.Append(platformPath);
        WebURL.Append(AppConst.DebugMode ? "test/" : "production/");
        WebURL.Append(version);
        WebURL.Append("/");
        return WebURL.ToString();
    }

    /// <summary>
    /// 检查URL是否可用
    /// </summary>
    /// <returns></returns>
    IEnumerator CheckURL()
    {
        int version = _currentSonApp == MAINAPP ? AppConst.wrapVersion:_currentVersion;
        string rootPath = GetResRootPath(version);
        {
#if UNITY_EDITOR || UNITY_EDITOR_64|| UNITY_EDITOR_WIN
#else
            //CN不走此处
            if (!AppConst.config.testLocalUrl && !PluginManager.Instance.internalSDk.isInCN())
            {
                string testJson = PluginManager.Instance.internalSDk.getMainAppUrls();
                if (!string.IsNullOrEmpty(testJson))
                {
                    try
                    {
                        RemoteConfig config = UnityEngine.JsonUtility.FromJson<RemoteConfig>(testJson);
                        if (config != null)
                        {
                            _currRemote = config;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        print("============RemoteConfig Error==============");
                        print(testJson);
                        print(ex.ToString());
                        print("============RemoteConfig Error==============");
                    }
                }
            }
#endif
        }
        ConfigUrls[] urls = AppConst.DebugMode ? _currRemote.test_urls : _currRemote.urls;

        foreach (ConfigUrls urlConfig in urls)
        {
       
            if (urlConfig == null || string.IsNullOrEmpty(urlConfig.url))
            {
                continue;
            }
            string encodeResRootPath = rootPath;
            if (!string.IsNullOrEmpty(urlConfig.slash))
            {
                encodeResRootPath = encodeResRootPath.Replace("//", "/").Replace("/", urlConfig.slash);
            }

            //检查到3次
            for (int i = 0; i < 3; ++i)
            {
                WebURL.Length = 0;
                WebURL.Append(urlConfig.url);
                WebURL.Append(encodeResRootPath);
                WebURL.Append(_currentSonApp);
                WebURL.Append(".zip.txt");
                if (!string.IsNullOrEmpty(urlConfig.suffix))
                {
                    WebURL.Append("?");
                    WebURL.Append(urlConfig.suffix);
                }
                print("CheckURL:" + WebURL.ToString());
                _request = UnityWebRequest.Get(WebURL.ToString());
                _request.timeout = 5;
                yield return _request.Send();
                if (_request.responseCode == 200)
                {
                    _request.Dispose();
                    _currUrls = urlConfig;
                    ToastServer();
                    yield break;
                }
                else
                {
                    _request.Dispose();
                }
                
                yield return new WaitForSeconds(1);
            }
        }
        if(OnFail != null)
        {
            OnFail(_currentSonApp);
        }
       
        CancelDownload();
    }

    void ToastServer()
    {
        if (AppConst.DebugMode)
        {
            PluginManager.Instance.internalSDk.makeToast("Download From:" + _currUrls.url);
        }
        UnityEngine.Debug.Log("Download From:" + _currUrls.url);
    }
    /// <summary>
    /// 应用是否已安装
    /// </summary>
    /// <returns><c>true</c>, if app is installed, <c>false</c> otherwise.</returns>
    /// <param name="app">App.</param>
    public bool IsAppIsInstalled (string app)
    {
        return File.Exists (Application.persistentDataPath + "/" + app + ".txt") && Directory.Exists (Application.persistentDataPath + "/" + app);
    }
    /// <summary>
    /// 初始化游戏
    /// </summary>
    public void InitGame ()
    {
        StartCoroutine (OnExtractResource ());
    }
    /// <summary>
    /// 释放数据
    /// </summary>
    /// <returns></returns>
    IEnumerator OnExtractResource ()
    {
        if (File.Exists (Application.persistentDataPath + "/" + MAINAPP + ".txt"))
        {
            if(AppConst.resVersion == PlayerPrefs.GetInt("MiniVersion", 0))
            {
                if (OnComplete != null)
                {
                    OnComplete(MAINAPP);
                }
                yield break;
            }
        }
        WWW www = new WWW(ResManager.streamingAssetPath+MAINAPP+".txt");
        yield return www;
        if (www.error != null) {
            yield break;
        }

        string[] files = www.text.Split ('\n');
        for (int i = 0; i < files.Length; i++) {
            string file = files[i];
            if(file.Length < 2)
            {
                continue;
            }
            string[] keyValue = file.Split ('|');
            bool canCopy = true;
            
            string localfile = Application.persistentDataPath + "/" + keyValue[0];
            if (File.Exists (localfile)) {
                string localMd5 = Util.md5file (localfile);
                if (keyValue [1].Equals (localMd5)) {
                    canCopy = false;
                    yield return new WaitForEndOfFrame ();
                } else {
                    File.Delete (localfile);
                }
            }
            if (canCopy) {
                if (Application.platform == RuntimePlatform.Android) {
                    yield return StartCoroutine (CopyFile (ResManager.streamingAssetPath + keyValue [0], Application.persistentDataPath + "/" + keyValue [0]));
                }else{
                    yield return StartCoroutine (CopyFile (Application.streamingAssetsPath + "/" + keyValue [0], Application.persistentDataPath + "/" + keyValue [0]));
                }
            }
            if (OnProgress != null)
            {
                OnProgress((i + 1) / (float)files.Length);
            }
        }

        files = new string[]{
            "lua/lua.unity3d",
            "lua/lua_cjson.unity3d",
            "lua/lua_comm.unity3d",
            "lua/lua_jit.unity3d",
            "lua/lua_lpeg.unity3d",
            "lua/lua_misc.unity3d",
            "lua/lua_protobuf.unity3d",
            "lua/lua_socket.unity3d",
            "lua/lua_system.unity3d",
            "lua/lua_system_injection.unity3d",
            "lua/lua_system_reflection.unity3d",
            "lua/lua_unityengine.unity3d",
        };
        for (int i = 0; i < files.Length; i++)
        {
            string file = files[i];
            if (File.Exists(Application.persistentDataPath + "/" + file))
            {
                File.Delete(Application.persistentDataPath + "/" + file);
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                yield return StartCoroutine(CopyFile(ResManager.streamingAssetPath + file, Application.persistentDataPath + "/" + file));
            }
            else
            {
                yield return StartCoroutine(CopyFile(Application.streamingAssetsPath + "/" + file, Application.persistentDataPath + "/" + file));
            }
        }
        PlayerPrefs.SetInt("MiniVersion", AppConst.resVersion);
        PlayerPrefs.Save();
        File.WriteAllText(Application.persistentDataPath + "/"+ MAINAPP + ".txt", www.text);
        www.Dispose();
        yield return new WaitForSeconds (0.1f);
        if (OnComplete != null) {
            OnComplete(MAINAPP);
        }
    }

    IEnumerator CopyFile(string srcFile, string desFile)
    {
        Debug.Log("CopyFile: "+ srcFile);
        string dir = Path.GetDirectoryName(desFile);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            WWW www = new WWW(srcFile);
            yield return www;
            if (www.isDone) {
                File.WriteAllBytes (desFile, www.bytes);
            }
            www.Dispose();
            yield return 0;
        }
        else
        {
            File.Copy(srcFile, desFile, true);
        }

        yield return new WaitForEndOfFrame();
    }
    /// <summary>
    /// 更新资源
    /// </summary>
    public void UpdateGame (string app, int version)
    { 
        if (version < 0)
        {
            version = AppConst.wrapVersion;
        }
        CancelDownload();
        _currentVersion = version;
        _currentSonApp = app;
        StartCoroutine (OnUpdateResource (app));
    }

    IEnumerator OnUpdateResource (string app)
    {
        if (!AppConst.UpdateMode)
        {//编辑器或非更新模式下
          
            yield return new WaitForEndOfFrame();
            if (OnComplete != null)
            {
                OnComplete(app);
            }
            yield break;
        }
        yield return CheckURL();

        Dictionary<string, string> oldFileKV = new Dictionary<string, string>();
        string localConfig = Application.persistentDataPath + "/" + app + ".txt";
        if (File.Exists(localConfig))
        {
            string[] cachedFiles = File.ReadAllLines(localConfig);
            for (int i = 0; i < cachedFiles.Length; i++)
            {
                if (cachedFiles[i].Length < 3)
                {
                    continue;
                }
                string[] keyValue = cachedFiles[i].Split('|');
                string f = keyValue[0];
                string md5 = keyValue[1];
                oldFileKV[f] = md5;
            }
            cachedFiles = null;
        }


        string rootPath = GetResRootPath(_currentVersion);

        WebURL.Length = 0;
        WebURL.Append(rootPath);
        WebURL.Append(app);
        WebURL.Append(".txt?");
        if (!string.IsNullOrEmpty(_currUrls.suffix))
        {
            WebURL.Append(_currUrls.suffix);
            WebURL.Append("&");
        }
        WebURL.Append("ran=");
        WebURL.Append(System.DateTime.Now.ToString("yyyymmddhhmmss"));

        string listUrl = _currUrls.url + EncodeURL(WebURL.ToString());

        Debug.Log("Download..." + listUrl);
        _request = UnityWebRequest.Get(listUrl);
        _request.timeout = 10;
        yield return _request.Send();
        if (_request.isError || _request.responseCode != 200)
        {
            _request.Dispose();
            Debug.LogError("AppUpdateAndDownload>> 更新失败:" + listUrl);
            if (OnComplete != null)
            {
                OnComplete(app);
            }
            yield break;
        }
        string[] files = _request.downloadHandler.text.Split('\n');
        _request.Dispose();
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic["story_id"] = app;
        dic["download_from"] = _currUrls.url;
        int updateCount = 0;
        string dataPath = Application.persistentDataPath + "/";
        if (files != null && files.Length > 0)
        {//先验证文件是否需要完全更新：超过20个文件将会更新
            int len = files.Length;
            for (int i = 0; i < len; ++i)
            {
                if (files[i].Length < 3)
                {
                    continue;
                }
                string[] keyValue = files[i].Split('|');
                string f = keyValue[0];
                string localfile = (dataPath + f).Trim();
                if (!IsInsideFolder(localfile, dataPath))
                {
                    continue;
                }
                bool canUpdate = !File.Exists(localfile);
                if (!canUpdate)
                {
                    string remoteMd5 = keyValue[1].Trim();
                    if (oldFileKV.ContainsKey(f))
                    {
                        if (File.Exists(localfile + "_"))
                        {
                            string alreadyMd5 = Util.md5file(localfile + "_");
                            canUpdate = !remoteMd5.Equals(alreadyMd5);
                        }
                        else
                        {
                            string oldMd5 = oldFileKV[f];
                            canUpdate = !remoteMd5.Equals(oldMd5);
                        }
                    }
                    else
                    {
                        canUpdate = true;
                    }
                }
                if (canUpdate)
                {
                    updateCount++;
                }
            }
            if (updateCount > 20)
            {//超过20个文件将会更新mainapp
                if (_currentSonApp == MAINAPP)
                { //我们只要下载ZIP文件
                    PluginManager.Instance.analyticsPlugin.SendEvent("update_start", dic);
                    string updateUrl = "update.zip";
                    string updateFile = dataPath + "update.zip";
                    Debug.Log("AppUpdateAndDownload>> 更新:" + updateUrl +"  - "+ updateFile);
                    yield return _DownLoad(updateUrl, updateFile, (obj) => {
                        if (OnProgress != null)
                        {
                            OnProgress(obj);
                        }
                    }, null, null, true);
                    yield return UnZip(updateFile, Application.persistentDataPath);
                    if (File.Exists(updateFile))
                    {
                        File.Delete(updateFile);
                    }
                }
                else
                {
                    DownloadSonApp(_currentSonApp, _currentVersion);
                    yield break;
                }
            }
        }



        System.Array.Reverse(files);
        List<string> updateFiles = new List<string>();
        bool haveUpdate = false;
        if (files != null && files.Length > 0)
        {
            if (updateCount > 0 && _currentSonApp != MAINAPP)
            {//mainapp需要解压不做event处理
                PluginManager.Instance.analyticsPlugin.SendEvent("update_start", dic);
            }

            int len = files.Length;
            for (int i = 0; i < len; ++i)
            {
                if (files[i].Length < 3)
                    continue;

                string[] keyValue = files[i].Split('|');
                string f = keyValue[0];
                string localfile = (dataPath + f).Trim();
                if (!IsInsideFolder(localfile, dataPath))
                    continue;
                updateFiles.Add(localfile);
                string path = Path.GetDirectoryName(localfile);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
           

                bool canUpdate = !File.Exists(localfile);
                string remoteMd5 = keyValue[1].Trim();
                if (!canUpdate)
                {
                    if (oldFileKV.ContainsKey(f))
                    {
                        if (File.Exists(localfile + "_"))
                        {
                            string alreadyMd5 = Util.md5file(localfile + "_");
                            canUpdate = !remoteMd5.Equals(alreadyMd5);
                        }
                        else
                        {
                            string alreadyMd5 = Util.md5file(localfile);
                            canUpdate = !remoteMd5.Equals(alreadyMd5);
                            if (canUpdate)
                            {
                                Debug.Log("md5不一致：" + localfile +"  "+ alreadyMd5 +" - "+ remoteMd5);
                            }
                        }
                    }
                    else
                    {
                        canUpdate = !remoteMd5.Equals(Util.md5file(localfile));
                    }
                }
                if (canUpdate)
                {
                    haveUpdate = true;
                    WebURL.Length = 0;
                    WebURL.Append(f);
                    WebURL.Append("?");
                    if (!string.IsNullOrEmpty(_currUrls.suffix))
                    {
                        WebURL.Append(_currUrls.suffix);
                        WebURL.Append("&");
                    }
                    WebURL.Append("ran=");
                    WebURL.Append(remoteMd5);
                    string fileUrl = WebURL.ToString();
                    yield return _DownLoad(fileUrl, localfile);

                    if (_isError)
                    {//更新过程中出错了

                        _failCount++;
                        if (_failCount >= 2)
                        {
                            if (OnFail != null)
                            {
                                OnFail(_currentSonApp);
                            }
                            CancelDownload();
                            yield break;
                        }
                        else
                        {
                            UpdateGame(_currentSonApp, _currentVersion);
                            _failCount = 1;
                            yield break;
                        }
                        
                    }
                    else if(OnProgress !=null)
                    {
                        OnProgress(i / (float)len);
                    }
                }
            }
        }

        //下载完成
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < updateFiles.Count; i++)
        {
            string f = updateFiles[i];
            if (File.Exists(f + "_"))
            {
                if (File.Exists(f))
                {
                    File.Delete(f);
                }
                File.Move(f + "_", f);
            }
        }
        yield return new WaitForEndOfFrame();
        updateFiles.Clear();
        updateFiles = null;
        yield return new WaitForEndOfFrame();
        File.WriteAllLines(localConfig, files);
        oldFileKV.Clear();
        oldFileKV = null;
        if (updateCount > 0)
            PluginManager.Instance.analyticsPlugin.SendEvent("update_completed", dic);
        if (!haveUpdate)
        {
            if (OnNoUpdate != null)
            {
                OnNoUpdate();
            }
        }
        if (OnComplete != null)
        {
            OnComplete(app);
        }

    }

    /// <summary>
    /// 下载子APP
    /// </summary>
    /// <param name="sonAppName"></param>
    public void DownloadSonApp(string sonAppName, int version)
    {
        if (version < 0)
        {
            version = AppConst.wrapVersion;
        }
        CancelDownload();
        _currentSonApp = sonAppName;
        _currentVersion = version;
        StartCoroutine(DownloadNextApp());
    }

    IEnumerator UnZip(string localfile, string dataPath)
    {
        System.IO.Compression.ZipFile.ExtractToDirectory(localfile, dataPath, true);
        yield return new WaitForEndOfFrame();
    }

    IEnumerator DownloadNextApp()
    {
        if (!AppConst.UpdateMode)
        {//编辑器或非更新模式下
      
            yield return new WaitForEndOfFrame();
            if (OnFail != null)
            {
                OnFail(_currentSonApp);
            }
            yield break;
        }
        yield return CheckURL();

        string zipFile = Application.persistentDataPath + "/" + _currentSonApp + ".zip";
        yield return _DownLoad(_currentSonApp + ".zip", zipFile, (obj) => {
            if (OnProgress != null)
            {
                OnProgress(obj);
            }
        }, null, null, true);
        if (_isError)
        {
            if (OnFail != null)
            {
                OnFail(_currentSonApp);
            }
            yield break;
        }
        yield return UnZip(zipFile, Application.persistentDataPath);
        if (OnComplete != null)
        {
            OnComplete(_currentSonApp);
        }
    }



    /// <summary>
    /// 取消下载
    /// </summary>
    public void CancelDownload()
    {
        StopAllCoroutines();
        _failCount = 0;
        try
        {
            if (_fs != null)
            {
                _fs.Close();
                _fs = null;
            }

            if (_request != null)
            {
                _request.Dispose();
                _request = null;
            }

            if (_downloader != null)
            {
                _downloader.Dispose();
                _downloader = null;
            }
        }
        catch
        {

        }
        _isDownloading = false;
        _isError = false;
    }


    void OnDestroy()
    {
        CancelDownload();
    }

    /// <summary>
    /// 删除app
    /// </summary>
    /// <param name="app">App.</param>
    public void DeleteApp (string app)
    {
        app = app.ToLower();
        if (File.Exists (Application.persistentDataPath + "/" + app + ".txt")) {
            File.Delete (Application.persistentDataPath + "/" + app + ".txt");
        }
        if (Directory.Exists (Application.persistentDataPath + "/" + app)) {
            Directory.Delete (Application.persistentDataPath + "/" + app, true);
        }
        if (Directory.Exists (Application.persistentDataPath + "/" + app + "raw")) {
            Directory.Delete (Application.persistentDataPath + "/" + app + "raw", true);
        }
        if (File.Exists (Application.persistentDataPath + "/" + app + "lua.zip")) {
            File.Delete (Application.persistentDataPath + "/" + app + "lua.zip");
        }
        if (File.Exists (Application.persistentDataPath + "/" + app + ".zip")) {
            File.Delete (Application.persistentDataPath + "/" + app + ".zip");
        }
        if (File.Exists (Application.persistentDataPath + "/" + app + "raw.zip")) {
            File.Delete (Application.persistentDataPath + "/" + app + "raw.zip");
        }
    }


    /// <summary>
    /// 下载一文件到本地
    /// </summary>
    /// <param name="fileUrl">File URL.</param>
    /// <param name="localUrl">Local URL.</param>
    /// <param name="onProgress">On progress.</param>
    /// <param name="onComplete">On complete.</param>
    /// <param name="onFail">On fail.</param>
    /// <param name="isZip">绝对路径</param>
    public void DownloadAFile (string app, string fileUrl, string localUrl, System.Action<float> onProgress = null, System.Action onComplete = null, System.Action onFail = null, bool isZip = false)
    {
        string[] fileInfos = fileUrl.Split('/');
        if (fileInfos.Length < 2)
        {
            return;
        }
        StringBuilder result = new StringBuilder();
        int v;
        if (!int.TryParse(fileInfos[0],out v))
        {
            result.Append(fileInfos[0]);
            result.Append("/");
        }
        else
        {
            _currentVersion = v;
        }
        for (int i = 1; i < fileInfos.Length; i++)
        {
            result.Append(fileInfos[i]);
            if (i+1< fileInfos.Length)
            {
                result.Append("/");
            }
        }
        _currentSonApp = app;
        string urlPath = result.ToString();
      

        StartCoroutine(_DownLoad(urlPath, localUrl, onProgress, onComplete, onFail, isZip, true));


    }
    IEnumerator CheckZipFileMeta(string zipUrl)
    {
        _zipMeta = null;
        if (!string.IsNullOrEmpty(_currUrls.suffix))
        {
            _request = UnityWebRequest.Get(zipUrl + ".txt?" + _currUrls.suffix);
        }
        else
        {
            _request = UnityWebRequest.Get(zipUrl + ".txt");
        }
        _request.disposeDownloadHandlerOnDispose = true;
        yield return _request.Send();
        if (!_request.isError)
        {
            if (_request.responseCode == 200)
            {
                _zipMeta = _request.downloadHandler.text;
            }
        }
        _request.Dispose();
    }


    IEnumerator _DownLoad(string fileUrl, string localUrl, System.Action<float> loadProgress = null, System.Action loadComplete = null, System.Action loadFail = null, bool isZip = false, bool autoMoveFile = false)
    {
        _isError = false;
        _total = 0;
        if (localUrl.IndexOf(Application.persistentDataPath) == -1)
        {//相对路径
            localUrl = Application.persistentDataPath + "/" + localUrl;
        }
        string rootUrl = GetResRootPath(_currentVersion);
        WebURL.Length = 0;
        WebURL.Append(rootUrl);
        WebURL.Append(fileUrl);

        string url = _currUrls.url + EncodeURL(WebURL.ToString());
        if (isZip)
        {
            yield return CheckZipFileMeta(url);
            if (!string.IsNullOrEmpty(_zipMeta))
            {//zip包验证
                string[] metas = _zipMeta.Split('|');
                if (metas.Length == 2)
                {
                    if (File.Exists(localUrl) && Util.md5file(localUrl) == metas[0])
                    {//本地和远程zip文件md5是一样的，这里走本地缓存
                        Debug.Log("Download...和本地相同:" + localUrl);
                        if (loadComplete != null)
                        {
                            loadComplete();
                        }
                        yield break;
                    }
                    _total = int.Parse(metas[1]);
                }
            }
        }
        if (!string.IsNullOrEmpty(_currUrls.suffix))
        {
            if (url.IndexOf(_currUrls.suffix) == -1)
            {
                url = url + "?" + _currUrls.suffix;
            }

        }
        Debug.Log("Download..." + url + " \t\tSize:" + _total);

        _isDownloading = true;
        string folder = Path.GetDirectoryName(localUrl);
        if(!Directory.Exists(localUrl))
            Directory.CreateDirectory(folder);
        string tempLocalUrl = localUrl + "_";
        if (_fs != null)
        {
            _fs.Close();
        }
        if (isZip)
        {
            if (File.Exists(localUrl))
            {
                File.Delete(localUrl);
            }
            _fs = new FileStream(localUrl, FileMode.CreateNew);
        }
        else
        {
            if (File.Exists(tempLocalUrl))
            {
                File.Delete(tempLocalUrl);
            }
            _fs = new FileStream(tempLocalUrl, FileMode.CreateNew);
           

        }
        if (_downloader != null)
        {
            _downloader.Dispose();
            _downloader = null;
        }
        _downloader = new WebRequestDownloader(_total, url, _fs, loadProgress);
        yield return _downloader;
        _downloader.Dispose();

        if (_fs != null)
        {
            _fs.Close();
            _fs.Dispose();
        }
        _fs = null;
        
        try
        {
            if (_downloader.isError)
            {
                _isDownloading = false;
                _isError = true;
                if(File.Exists(tempLocalUrl))
                    File.Delete(tempLocalUrl);
                if(File.Exists(localUrl))
                    File.Delete(localUrl);
                if (loadFail != null)
                {
                    loadFail();
                }
                yield break;
            }
            if (_request != null)
                _request.Dispose();
        }
        catch
        {

        }
        if (autoMoveFile && !_isError)
        {
            if (!isZip)
            {
                if (File.Exists(tempLocalUrl))
                {//下载的是非zip文件需要替换旧文件
                    if (File.Exists(localUrl))
                    {
                        File.Delete(localUrl);
                    }
                    File.Move(tempLocalUrl, localUrl);
                }
            }

        }
        _isDownloading = false;
        _isError = false;
        _downloader = null;
        if (loadComplete != null)
        {
            loadComplete();
        }
    }
}
