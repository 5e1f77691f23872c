/*
 * Runs as a Windows service that loads a backup configuration once at start and then wakes every
 * minute to check whether the configured hour and minute have arrived. OnStart resolves the
 * database host through GetDBIP and then calls ReadDBBackupConfig, which fills the fields the
 * timer handler DBAutoBackup reads later, so configuration changes take effect only after a
 * restart. When the time matches and auto backup is on, DBBackup writes the backup files. If
 * network storage is on and the share host answers a ping, the share is mapped to a drive letter,
 * the files are copied, files past the retention weeks are pruned locally and on the share, and
 * the mapping is dropped. These steps hand results to each other through fields (DBBakList,
 * localBackupPath, netBackupPath, localNetName), so their order in DBAutoBackup matters.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Data;
using System.IO;
using System.Timers;
using System.Runtime.CompilerServices;

namespace DBAutoBackupWS
{
    /// <summary>
    /// Service type that Program.Main passes to ServiceBase.Run; its ServiceName is set in
    /// InitializeComponent.
    /// </summary>
    public class PCDataAutoBackupWS : ServiceBase
    {
        /// <summary>
        /// Database host handed to the data layer before the configuration is read. OnStart sets it
        /// through GetDBIP, from the DBIP setting, or loopback when that is blank.
        /// </summary>
        private string DBIP = string.Empty;

        private B_PCDataAutoBackup bm = new B_PCDataAutoBackup();
        /// <summary>
        /// One message list shared by every step, including the handler that runs on the timer
        /// thread; each step clears it (GetDBIP replaces it) before adding the line it writes.
        /// </summary>
        private ArrayList arrLog = new ArrayList();

        /// <summary>
        /// 备份配置模型
        /// </summary>
        private DBAutoBackupConfigModel dbAutoBackupConfigModel;

        /// <summary>
        /// 系统库名
        /// </summary>
        private string sysDBName = string.Empty;

        /// <summary>
        /// 待备份数据库列表
        /// </summary>
        private ArrayList DBBakList = new ArrayList();

        /// <summary>
        /// 本地备份路径
        /// </summary>
        private string localBackupPath = string.Empty;

        /// <summary>
        /// 网络磁盘备份路径
        /// </summary>
        private string netBackupPath = string.Empty;

        /// <summary>
        /// 网盘映射盘符
        /// </summary>
        private string localNetName = "U:";

        /// <summary>
        /// Drive mapping helper; CreateNetMapping and DelNetMapping judge its CreateDrive and
        /// DisconnectDrive results only by comparing the returned text with fixed status strings.
        /// </summary>
        private NetworkConnection net = new NetworkConnection();

        /// <summary>
        /// 是否存在备份配置
        /// </summary>
        private bool isExistBackupConfig = false;

        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PCDataAutoBackupWS()
        {
            // Only sets up the container and service name; no configuration is read until OnStart.
            InitializeComponent();
        }

        /// <summary>
        /// 服务启动事件
        /// </summary>
        /// <param name="args"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStart(string[] args)
        {
            // A failure here is logged and rethrown, so the service fails to start instead of
            // running with no timer.
            try
            {
                EventLog.WriteEntry("数据库自动备份服务开始启动");
                arrLog.Clear();
                arrLog.Add("数据库自动备份服务开始启动");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                arrLog.Clear();
                arrLog.Add("初始化服务环境");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                // GetDBIP must run first, because ReadDBBackupConfig copies DBIP onward before it
                // runs any query.
                GetDBIP();
                //开始同步前先读取备份配置
                ReadDBBackupConfig();

                arrLog.Clear();
                arrLog.Add("服务环境初始化成功");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                //服务启动后，每分钟检查一次是否到达备份时间，并进行相应备份计划。
                System.Timers.Timer t1 = new System.Timers.Timer();
                // DBAutoBackup matches only hour and minute, so a one-minute interval is what lets
                // a tick fall inside the configured minute; the seconds part of the configured
                // time plays no part in the match.
                t1.Interval = 60000;//执行间隔时间,单位为毫秒; 这里实际间隔为1分钟  
                t1.Elapsed += new System.Timers.ElapsedEventHandler(DBAutoBackup);
                t1.AutoReset = true;
                // The first check runs one interval after start, not at once.
                t1.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；  
            }
            catch (Exception e)
            {
                arrLog.Clear();
                arrLog.Add("备份服务启动异常：" + e.Message);
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                Log.GetIns().WriteErrorLog(e, Log.LogType.SqlError);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStop()
        {
            // Only writes the stop message to the event log and the readme log.
            EventLog.WriteEntry("数据库自动备份服务准备开始停止");
            arrLog.Clear();
            arrLog.Add("数据库自动备份服务准备开始停止");
            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
        }

        #region 自定义方法

        /// <summary>
        /// 备份计划执行函数
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DBAutoBackup(object source, ElapsedEventArgs e)
        {
            try
            {
                //获取触发备份时间（小时、分钟、秒）
                int nHour = e.SignalTime.Hour;
                int nMinute = e.SignalTime.Minute;
                int nSeconds = e.SignalTime.Second;

                // The model stays null when ReadDBBackupConfig found no configuration row, and
                // every tick then does nothing.
                if (dbAutoBackupConfigModel != null)
                {
                    if (!string.IsNullOrWhiteSpace(dbAutoBackupConfigModel.BackupTime))
                    {
                        string backupTime = dbAutoBackupConfigModel.BackupTime;
                        // BackupTime is split on colons. For "2:30:00" the hour is the text before
                        // the first colon (2), the minute is the two characters after it (30) and
                        // the seconds the two after the last colon (00). A value with no colon, or
                        // a one-digit minute such as "2:5:00", makes Substring or Convert throw,
                        // and the catch below logs it.
                        int backupTime_h = Convert.ToInt32(backupTime.Substring(0, backupTime.IndexOf(":")));//小时
                        int backupTime_m = Convert.ToInt32(backupTime.Substring(backupTime.IndexOf(":") + 1, 2));//分钟
                        int backupTime_s = Convert.ToInt32(backupTime.Substring(backupTime.LastIndexOf(":") + 1, 2));//秒

                        // A match needs both the hour and the minute to be equal; the tick's
                        // seconds are read but not compared.
                        if (nHour == backupTime_h && nMinute == backupTime_m)
                        {
                            // With AutoBackup off, each matching tick only logs that the plan is
                            // stopped.
                            if (dbAutoBackupConfigModel.AutoBackup)
                            {
                                arrLog.Clear();
                                arrLog.Add("数据库备份计划开始...");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                                //获取了系统库名、数据库备份配置信息之后，就可以进行数据备份、传输、删除操作了
                                //1.备份每个数据库
                                DBBackup();

                                //2.传输备份文件
                                if (dbAutoBackupConfigModel.NetworkStorage)
                                {
                                    //判断存储路径IP是否连接通畅
                                    bool bflag = CheckNetworkIPState();
                                    // When the share host does not answer, or the mapping fails,
                                    // neither the copy nor any pruning runs, so local files past
                                    // the retention period also stay until a run where the share
                                    // is reachable.
                                    if (bflag)
                                    {
                                        bool bres = CreateNetMapping();
                                        if (bres)
                                        {
                                            // CopyFile sets netBackupPath, which DelFile then
                                            // reads, so it must come first. DelNetMapping comes
                                            // last because both steps work through the mapped
                                            // letter.
                                            CopyFile();
                                            DelFile();

                                            DelNetMapping();
                                        }
                                    }
                                }

                                arrLog.Clear();
                                arrLog.Add("数据库备份计划执行结束...");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                            }
                            else
                            {
                                arrLog.Clear();
                                arrLog.Add("数据库备份计划已停止...");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                //出现异常之后，防止又无法断开网盘映射的情况，所以断开一次映射
                net.DisconnectDrive(localNetName);

                // The exception is logged and not rethrown, so the timer keeps firing and the
                // check runs again on later ticks.
                arrLog.Clear();
                arrLog.Add("备份出现异常：" + ex.Message);
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                Log.GetIns().WriteErrorLog(ex, Log.LogType.SqlError);
            }
        }

        /// <summary>
        /// 获取数据库所在主机IP
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetDBIP()
        {
            try
            {
                // Replaces the shared list with a new one instead of clearing it; either way only
                // the one message is written.
                arrLog = new ArrayList();
                arrLog.Add("读取配置文件获取数据库所在主机IP");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                DBIP = new AppConfig().GetAppConfigValue("DBIP");
                arrLog = new ArrayList();
                arrLog.Add(string.Format("读取数据库所在主机IP为：【{0}】", DBIP));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                if (string.IsNullOrWhiteSpace(DBIP))
                {
                    DBIP = "127.0.0.1";
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("数据库所在主机IP为空，赋值为：【{0}】", DBIP));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                }

                arrLog = new ArrayList();
                arrLog.Add("获取数据库所在主机IP结束");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
            }
            catch
            {
                // Errors go up to OnStart, whose catch logs them and fails the start.
                throw;
            }
        }

        /// <summary>
        /// 从SQL数据库里面读取备份配置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadDBBackupConfig()
        {
            #region 配置读取
            try
            {
                arrLog.Clear();
                arrLog.Add("数据库备份配置读取准备开始...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                //为ADO.NET设置当前IP
                DB.DBIP = this.DBIP;

                //首先寻找名为 RMSSYS、HL7SYS的系统库
                DataTable sysDB = bm.GetSysDataBase();
                // RMSSYS wins when both databases exist; if neither exists, sysDBName stays empty
                // and no configuration is read.
                if (sysDB.Select("name='RMSSYS'").Count() > 0)
                {
                    sysDBName = "RMSSYS";
                }
                else if (sysDB.Select("name='HL7SYS'").Count() > 0)
                {
                    sysDBName = "HL7SYS";
                }
                else
                {
                    sysDBName = string.Empty;
                }
                arrLog.Clear();
                arrLog.Add(string.Format("获取系统库名结果：【{0}】", sysDBName));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                //根据系统库名去查询其有无备份配置表，若有，则读取，若无，则说明此库不需要备份
                DataTable dtBackupConfig = new DataTable();

                if (!string.IsNullOrWhiteSpace(sysDBName))
                {
                    DB.DBName = sysDBName;
                    isExistBackupConfig = bm.isExistDBBackupConfig("dbBackupConfig");

                    arrLog.Clear();
                    arrLog.Add(string.Format("当前会话数据库：【{0}】，是否存在备份配置表：【{1}】", sysDBName, isExistBackupConfig.ToString()));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                    if (isExistBackupConfig)
                    {
                        dtBackupConfig = bm.GetDBBackupConfig();
                    }
                }


                // dtBackupConfig is still the empty table made above when there is no system
                // database or no configuration table, so the else branch runs and the model stays
                // null.
                if (dtBackupConfig.Rows.Count > 0)
                {
                    // When the table has several rows, only the last one is used.
                    DataRow dr = dtBackupConfig.Rows[dtBackupConfig.Rows.Count - 1];

                    arrLog.Clear();
                    arrLog.Add(string.Format("备份配置规则：【{0}】", dr["AutoBackup"].ToString()));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                    dbAutoBackupConfigModel = new DBAutoBackupConfigModel();
                    // Each column is converted from its text form. A non-numeric id or
                    // DeleteFileWeeks, or a flag that is not "True" or "False" (for example "1"),
                    // throws, and the service fails to start.
                    dbAutoBackupConfigModel.id = Convert.ToInt32(dr["id"].ToString());
                    dbAutoBackupConfigModel.AutoBackup = Convert.ToBoolean(dr["AutoBackup"].ToString());
                    dbAutoBackupConfigModel.BackupTime = dr["BackupTime"].ToString();
                    dbAutoBackupConfigModel.BackupPath = dr["BackupPath"].ToString();
                    dbAutoBackupConfigModel.NetworkStorage = Convert.ToBoolean(dr["NetworkStorage"].ToString());
                    dbAutoBackupConfigModel.NetworkRootPath = dr["NetworkRootPath"].ToString();
                    dbAutoBackupConfigModel.NetworkSubPath = dr["NetworkSubPath"].ToString();
                    dbAutoBackupConfigModel.NetworkUserName = dr["NetworkUserName"].ToString();
                    dbAutoBackupConfigModel.NetworkPwd = dr["NetworkPwd"].ToString();
                    // DeleteFileWeeks becomes a day limit in DelFile as weeks times 7.
                    dbAutoBackupConfigModel.DeleteFileWeeks = Convert.ToInt32(dr["DeleteFileWeeks"].ToString());
                }
                else
                {
                    arrLog.Clear();
                    arrLog.Add("未读取到数据库备份配置");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                }

                arrLog.Clear();
                arrLog.Add("数据库备份配置读取完成...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

            }
            catch
            {
                // Errors reach OnStart's catch, which logs them and rethrows.
                throw;
            }
            #endregion
        }

        /// <summary>
        /// 创建网络盘符映射
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateNetMapping()
        {
            bool bres = false;
            try
            {
                arrLog.Clear();
                arrLog.Add("创建网络盘符映射准备开始...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                // Reset to U: on every run, because an earlier run may have left the field at V:.
                localNetName = "U:";
                String res = string.Empty;
                res = net.CreateDrive(localNetName, dbAutoBackupConfigModel.NetworkRootPath, dbAutoBackupConfigModel.NetworkUserName, dbAutoBackupConfigModel.NetworkPwd);
                // V: is tried only when the first result is the string for an occupied letter; any
                // other failure text ends the attempt with false.
                if (res == "此盘符已被占用...")
                {
                    localNetName = "V:";
                    res = net.CreateDrive(localNetName, dbAutoBackupConfigModel.NetworkRootPath, dbAutoBackupConfigModel.NetworkUserName, dbAutoBackupConfigModel.NetworkPwd);
                }

                // Only the exact success text counts; any other result leaves bres false and
                // DBAutoBackup skips copying and pruning.
                if (res == "映射成功")
                    bres = true;

                arrLog.Clear();
                arrLog.Add(string.Format("映射网盘结果：【{0}】", bres.ToString()));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                arrLog.Clear();
                arrLog.Add("创建网络盘符映射完成...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
            }
            catch
            {
                throw;
            }
            return bres;
        }

        /// <summary>
        /// 断开网络映射
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DelNetMapping()
        {
            try
            {
                arrLog.Clear();
                arrLog.Add("断开网盘映射准备开始...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                string res = string.Empty;
                // Disconnects whichever letter CreateNetMapping chose last, U: or V:.
                res = net.DisconnectDrive(localNetName);

                bool bres = false;
                // The result is only logged, not returned, so a failed disconnect does not stop
                // the run.
                if (res == "映射成功")
                    bres = true;

                arrLog.Clear();
                arrLog.Add(string.Format("断开网络盘符结果：【{0}】", bres.ToString()));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                arrLog.Clear();
                arrLog.Add("断开网盘映射完成...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 执行备份操作
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DBBackup()
        {
            try
            {
                // The list handed on holds only the system database name, so that is the one
                // database backed up here.
                ArrayList arrDB = new ArrayList();
                arrDB.Add(sysDBName);

                localBackupPath = dbAutoBackupConfigModel.BackupPath;
                // GetFilePath creates the folder when it is missing and ends the path with a
                // directory separator, so file names can be appended directly.
                localBackupPath = GetFilePath(localBackupPath);
                // One timestamp is taken and passed on for the whole batch.
                DateTime backupTime = DateTime.Now;

                arrLog.Clear();
                arrLog.Add(string.Format("备份数据库【{0}】开始...", sysDBName));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                arrLog.Clear();
                arrLog.Add(string.Format("备份路径：【{0}】", localBackupPath));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                // The returned list is kept in a field for CopyFile, which treats each entry as a
                // full local file path.
                DBBakList = bm.DataBaseBackup(arrDB, localBackupPath, backupTime);

                bool bres = false;
                // An empty list is logged as false, and CopyFile then copies nothing and leaves
                // netBackupPath empty.
                if (DBBakList.Count > 0)
                    bres = true;

                arrLog.Clear();
                arrLog.Add(string.Format("备份数据库【{0}】结果：【{1}】", sysDBName, bres.ToString()));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 传输备份文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CopyFile()
        {
            try
            {
                // Nothing is copied if the backup produced no files, and the share path stays empty
                // so that DelFile prunes no share folder of an earlier run.
                netBackupPath = string.Empty;
                if (DBBakList.Count > 0)
                {
                    arrLog.Clear();
                    arrLog.Add("传输备份文件准备开始...");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                    arrLog.Clear();
                    arrLog.Add("开始上传备份文件...");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                    // The target is the mapped letter plus the optional sub path, ending with a
                    // directory separator. For example, "U:" with "/bak" gives "U:/bak/", and an
                    // empty sub path gives "U:" and the directory separator.
                    netBackupPath = dbAutoBackupConfigModel.NetworkSubPath;
                    if (string.IsNullOrWhiteSpace(netBackupPath))
                        netBackupPath = localNetName + Path.DirectorySeparatorChar;
                    else
                        netBackupPath = localNetName + netBackupPath;

                    // The target folder must exist before File.Copy. GetFilePath creates it and
                    // ends the path with a directory separator.
                    netBackupPath = GetFilePath(netBackupPath);
                    // Each copy overwrites a file of the same name on the share, so running twice
                    // in one day replaces that day's copy.
                    for (int j = 0; j < DBBakList.Count; j++)
                    {
                        // The file name is the text after the last directory separator of the local
                        // backup path.
                        string netBackupFile = netBackupPath + DBBakList[j].ToString().Substring(DBBakList[j].ToString().LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        //将每个需要备份的数据库复制到网络磁盘上去（即使目标文件已存在）。
                        File.Copy(DBBakList[j].ToString(), netBackupFile, true);
                    }

                    arrLog.Clear();
                    arrLog.Add("传输备份文件结束...");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                    arrLog.Clear();
                    arrLog.Add("文件上传完成");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除指定目录下的指定文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DelFile()
        {
            try
            {
                FileInfo f;
                // f and t are reused for both the local and the share pass.
                TimeSpan t = new TimeSpan();

                //如果本地目录存在配置中指定的存储周数以前的备份文件，则删除之
                arrLog.Clear();
                arrLog.Add("删除本地超期备份文件准备开始...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                if (!string.IsNullOrWhiteSpace(localBackupPath))
                {
                    // Every top-level file in the folder is checked, whatever its name, not only
                    // the files this run wrote; subfolders are not visited.
                    string[] files = Directory.GetFiles(localBackupPath);
                    foreach (string file in files)
                    {
                        f = new FileInfo(file);
                        // Age is measured from creation time, and t.Days counts whole days. With
                        // DeleteFileWeeks 2 the limit is 14, so a file 14 days and 23 hours old
                        // stays and one 15 full days old is deleted; with 0, any file at least one
                        // day old goes.
                        t = DateTime.Now - f.CreationTime;
                        if (t.Days > dbAutoBackupConfigModel.DeleteFileWeeks * 7)
                        {
                            f.Delete();
                        }
                    }
                }

                arrLog.Clear();
                arrLog.Add("删除本地超期备份文件结束...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                arrLog.Clear();
                arrLog.Add("删除网盘超期备份文件准备开始...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                // The share folder is the copy target folder without its trailing directory
                // separator.
                if (!string.IsNullOrWhiteSpace(netBackupPath))
                {
                    string[] files1 = Directory.GetFiles(netBackupPath.Substring(0, netBackupPath.LastIndexOf(Path.DirectorySeparatorChar)));
                    foreach (string file1 in files1)
                    {
                        f = new FileInfo(file1);
                        t = DateTime.Now - f.CreationTime;
                        // Same rule as the local pass, applied to the share folder.
                        if (t.Days > dbAutoBackupConfigModel.DeleteFileWeeks * 7)
                        {
                            f.Delete();
                        }
                    }
                }

                arrLog.Clear();
                arrLog.Add("删除网盘超期备份文件结束...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 获取存储目录
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFilePath(string filePath)
        {
            string filePath_r = filePath;
            try
            {
                // CreateDirectory also creates missing parent folders; an empty path throws here
                // and ends the run in DBAutoBackup's catch.
                if (!Directory.Exists(filePath_r))
                    Directory.CreateDirectory(filePath_r);

                // For example "D:\bak" becomes "D:\bak\", while a path that already ends in the
                // separator is returned unchanged.
                if (filePath_r[filePath_r.Length - 1] != Path.DirectorySeparatorChar)
                    filePath_r += Path.DirectorySeparatorChar;

            }
            catch
            {
                throw;
            }
            return filePath_r;
        }

        /// <summary>
        /// 判断存储路径IP是否连接通畅
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckNetworkIPState()
        {
            try
            {
                arrLog.Clear();
                arrLog.Add("判断网盘存储IP在线状态准备开始...");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                string netIP = dbAutoBackupConfigModel.NetworkRootPath;
                // NetworkRootPath is read as a UNC path: for "\\host\share" the two leading
                // characters are dropped, leaving "host\share", and the text before the next
                // backslash, "host", is pinged.
                netIP = netIP.Substring(2, netIP.Length - 2);
                netIP = netIP.Substring(0, netIP.IndexOf("\\"));
                bool bflag = GetIPLinkState(netIP);

                if (bflag)
                {
                    arrLog.Clear();
                    arrLog.Add("网盘存储IP网络连接正常，可以使用...");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);
                    return true;
                }
                else
                {
                    arrLog.Clear();
                    arrLog.Add("网盘存储IP网络连接失败，无法使用...");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System);

                    return false;
                }
            }
            catch
            {
                // Any failure, such as a root path with no backslash after the host, counts as
                // offline, so the network steps are skipped instead of ending the run.
                return false;
            }
        }

        /// <summary>
        /// 判断某IP是否连接通畅
        /// </summary>
        /// <param name="PCIP"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetIPLinkState(string PCIP)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(PCIP))
                {
                    Ping ping = new Ping();
                    //ping数据包
                    PingOptions option = new PingOptions();
                    // Marks the packet as not to be fragmented along the way.
                    option.DontFragment = true;
                    //ping数据内容
                    string data = "test ping";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    //超时时间
                    int time = 500;
                    // The timeout is 500 ms, so a host that replies more slowly is treated as
                    // unreachable.
                    PingReply reply = ping.Send(PCIP, time, buffer, option);
                    ping.Dispose();
                    // Any status other than Success, TimedOut for example, gives false, and
                    // exceptions such as a host name that cannot be resolved are caught below and
                    // also give false.
                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here, and only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the ServiceName the base class
        /// reports.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "PCDataAutoBackupWS";
        }
    }
}
