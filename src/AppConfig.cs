using System.Configuration;
using System.Runtime.CompilerServices;

namespace DBAutoBackupWS
{
    /// <summary>
    /// 读取程序配置文件（App.config）
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 获取 appSettings 中指定键的值，不存在时为 null
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAppConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
