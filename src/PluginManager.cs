/*
 * Gives one lazily created instance holding the platform SDK and analytics plugins; the first
 * access creates it without locking, and later accesses return that object.
 */
namespace LuaFramework
{
    /// <summary>
    /// 插件管理: 平台SDK与统计
    /// </summary>
    public class PluginManager
    {
        private static PluginManager m_instance;

        public InternalSDK internalSDk = new InternalSDK();
        public AnalyticsPlugin analyticsPlugin = new AnalyticsPlugin();

        public static PluginManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new PluginManager();
                }
                return m_instance;
            }
        }
    }
}
