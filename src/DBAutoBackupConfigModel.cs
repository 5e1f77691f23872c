namespace DBAutoBackupWS
{
    /// <summary>
    /// 备份配置模型，对应系统库中 dbBackupConfig 表的一行
    /// </summary>
    public class DBAutoBackupConfigModel
    {
        /// <summary>
        /// 配置编号
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 是否自动备份
        /// </summary>
        public bool AutoBackup { get; set; }

        /// <summary>
        /// 备份时间，如 02:30:00
        /// </summary>
        public string BackupTime { get; set; }

        /// <summary>
        /// 本地备份路径
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// 是否传输到网络存储
        /// </summary>
        public bool NetworkStorage { get; set; }

        /// <summary>
        /// 网络存储根路径（UNC），如 \\host\share
        /// </summary>
        public string NetworkRootPath { get; set; }

        /// <summary>
        /// 网络存储子路径
        /// </summary>
        public string NetworkSubPath { get; set; }

        /// <summary>
        /// 网络存储用户名
        /// </summary>
        public string NetworkUserName { get; set; }

        /// <summary>
        /// 网络存储密码
        /// </summary>
        public string NetworkPwd { get; set; }

        /// <summary>
        /// 备份文件保留周数
        /// </summary>
        public int DeleteFileWeeks { get; set; }
    }
}
