/*
 * Finds the PostgreSQL databases on the server, checks for and reads the dbBackupConfig table, and
 * dumps databases with pg_dump. The queries run through DB.GetDataTable against whichever database
 * DB.DBName names when they are called. DataBaseBackup takes the host and credentials from DB, and
 * it logs each failed dump instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Npgsql;

namespace DBAutoBackupWS
{
    /// <summary>
    /// 备份业务：系统库查找、备份配置读取、数据库备份
    /// </summary>
    public class B_PCDataAutoBackup
    {
        /// <summary>
        /// 获取服务器上的所有数据库，列名为 name
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable GetSysDataBase()
        {
            // pg_database is shared by the whole server, so the list is the same whichever
            // database is current.
            return DB.GetDataTable("select datname as name from pg_database");
        }

        /// <summary>
        /// 当前数据库中是否存在指定的表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool isExistDBBackupConfig(string tableName)
        {
            // information_schema.tables covers only the current database and the match is
            // case-sensitive, so tableName must keep its exact case.
            return DB.GetDataTable("select 1 from information_schema.tables where table_name = @tableName",
                new NpgsqlParameter("tableName", tableName)).Rows.Count > 0;
        }

        /// <summary>
        /// 读取备份配置表的所有行
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable GetDBBackupConfig()
        {
            // The name is quoted so PostgreSQL keeps its mixed case instead of folding it to lower
            // case.
            return DB.GetDataTable("select * from \"dbBackupConfig\" order by id");
        }

        /// <summary>
        /// 用 pg_dump 备份每个数据库到 path，返回生成的备份文件全路径
        /// </summary>
        /// <param name="dbNames"></param>
        /// <param name="path">以目录分隔符结尾</param>
        /// <param name="backupTime"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArrayList DataBaseBackup(ArrayList dbNames, string path, DateTime backupTime)
        {
            ArrayList files = new ArrayList();
            foreach (object dbName in dbNames)
            {
                // path is joined without a separator, so it must end with one; the file name is
                // the database name, an underscore, a 14-digit timestamp and .bak.
                string file = path + dbName + "_" + backupTime.ToString("yyyyMMddHHmmss") + ".bak";
                ProcessStartInfo psi = new ProcessStartInfo("pg_dump",
                    string.Format("-h \"{0}\" -U \"{1}\" -f \"{2}\" \"{3}\"", DB.DBIP, DB.DBUser, file, dbName));
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.EnvironmentVariables["PGPASSWORD"] = DB.DBPwd;
                using (Process p = Process.Start(psi))
                {
                    // Reading stderr to the end before WaitForExit keeps the child from stalling
                    // on a full pipe.
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    // A dump counts only when the exit code is 0 and the file exists, so the
                    // result can be shorter than dbNames or empty.
                    if (p.ExitCode == 0 && File.Exists(file))
                    {
                        files.Add(file);
                    }
                    else
                    {
                        ArrayList arrLog = new ArrayList();
                        arrLog.Add(string.Format("备份数据库【{0}】失败：{1}", dbName, error.Trim()));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                    }
                }
            }
            return files;
        }
    }
}
