using System.Data;
using System.Runtime.CompilerServices;
using Npgsql;

namespace DBAutoBackupWS
{
    /// <summary>
    /// ADO.NET 数据访问：连接 DBIP 主机上的当前数据库 DBName，登录名取自 App.config
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// 数据库所在主机IP
        /// </summary>
        public static string DBIP = string.Empty;

        /// <summary>
        /// 当前会话数据库，未选定系统库前为服务器自身的 postgres 库
        /// </summary>
        public static string DBName = "postgres";

        /// <summary>
        /// 登录用户名（App.config 中 DBUser）
        /// </summary>
        public static string DBUser
        {
            get { return new AppConfig().GetAppConfigValue("DBUser"); }
        }

        /// <summary>
        /// 登录密码（App.config 中 DBPwd）
        /// </summary>
        public static string DBPwd
        {
            get { return new AppConfig().GetAppConfigValue("DBPwd"); }
        }

        /// <summary>
        /// 在当前数据库执行SQL，返回结果表
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetDataTable(string sql, params NpgsqlParameter[] parameters)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = DBIP;
            builder.Database = DBName;
            builder.Username = DBUser;
            builder.Password = DBPwd;
            DataTable dt = new DataTable();
            using (NpgsqlConnection conn = new NpgsqlConnection(builder.ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                new NpgsqlDataAdapter(cmd).Fill(dt);
            }
            return dt;
        }
    }
}
