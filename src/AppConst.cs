namespace LuaFramework
{
    /// <summary>
    /// 游戏常量
    /// </summary>
    public static class AppConst
    {
        public class Config
        {
            public bool testLocalUrl = false;
        }

        /// <summary>
        /// 调试模式: 用测试服务器
        /// </summary>
        public const bool DebugMode = false;
        /// <summary>
        /// 更新模式: 从服务器更新资源
        /// </summary>
        public const bool UpdateMode = true;
        public const int wrapVersion = 1;
        public const int resVersion = 1;
        public static Config config = new Config();
    }
}
