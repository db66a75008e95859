using UnityEngine;

namespace LuaFramework
{
    public class ResManager
    {
        /// <summary>
        /// 包内资源目录, WWW可加载的URL, 以"/"结尾
        /// </summary>
        public static string streamingAssetPath
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return Application.streamingAssetsPath + "/";
                }
                return "file://" + Application.streamingAssetsPath + "/";
            }
        }
    }
}
