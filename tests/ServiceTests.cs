/*
 * Integration tests that start the backup service by calling its non-public OnStart and OnStop
 * through reflection and its DBAutoBackup handler directly, against the PostgreSQL server that
 * DBIP in App.config names. Each test recreates RMSSYS or HL7SYS with a dbBackupConfig row through
 * Sql, which also changes the static DB fields that the service reads. Results are checked through
 * the files produced and the System log, of which NewLog returns only the part appended since its
 * last call. Parallel runs are disabled because those static fields and the daily log files are
 * shared.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Timers;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBAutoBackupWS
{
    /// <summary>
    /// Drives the service as mono-service does, against the PostgreSQL server that App.config names.
    /// Each test makes RMSSYS / HL7SYS anew; the backup minute lies hours away so the live timer never matches.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Current hour plus three, at minute 7: at 14:25 it is 17:07, and from 21:00 on it rolls
        /// into the next day; only its time of day goes into the config.
        /// </summary>
        private static readonly DateTime BackupAt = DateTime.Today.AddHours(DateTime.Now.Hour + 3).AddMinutes(7);
        private readonly string root = Path.Combine(Path.GetTempPath(), "dbbak-" + Guid.NewGuid().ToString("N"));
        private readonly string localPath;
        /// <summary>
        /// Field initializers run before the constructor, so this is the size of the System log
        /// before the test wrote anything.
        /// </summary>
        private long logStart = LogLength("System");

        public ServiceTests()
        {
            localPath = Path.Combine(root, "local");
            // Drops leftovers of earlier tests so that each test starts without RMSSYS or HL7SYS.
            Drop("RMSSYS", "HL7SYS");
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private static void Sql(string db, string sql, params NpgsqlParameter[] parameters)
        {
            DB.DBIP = new AppConfig().GetAppConfigValue("DBIP");
            DB.DBName = db;
            DB.GetDataTable(sql, parameters);
        }

        /// <summary>Drops the databases and the pooled connections that the drop ended.</summary>
        private static void Drop(params string[] dbs)
        {
            foreach (string db in dbs)
                Sql("postgres", "drop database if exists \"" + db + "\" with (force)");
            // Pooled connections to a dropped database are dead, and clearing the pools keeps
            // later queries from reusing one.
            NpgsqlConnection.ClearAllPools();
        }

        private void Configure(string db, bool autoBackup, string time, string networkRoot = null)
        {
            Sql("postgres", "create database \"" + db + "\"");
            // dbBackupConfig.sql is read from the working directory and creates the table in the
            // new database.
            Sql(db, File.ReadAllText("dbBackupConfig.sql"));
            // NetworkStorage is true only when a network root is given; the subpath is /bak/ and
            // backups are kept for one week.
            Sql(db, "insert into \"dbBackupConfig\" (AutoBackup, BackupTime, BackupPath, NetworkStorage, NetworkRootPath, NetworkSubPath, DeleteFileWeeks) values (@a, @t, @p, @n, @r, '/bak/', 1)",
                new NpgsqlParameter("a", autoBackup), new NpgsqlParameter("t", time), new NpgsqlParameter("p", localPath),
                new NpgsqlParameter("n", networkRoot != null), new NpgsqlParameter("r", networkRoot ?? ""));
        }

        private static string LogPath(string type)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", type + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        private static long LogLength(string type)
        {
            return File.Exists(LogPath(type)) ? new FileInfo(LogPath(type)).Length : 0;
        }

        /// <summary>System log written since the last call.</summary>
        private string NewLog()
        {
            byte[] all = File.ReadAllBytes(LogPath("System"));
            // Decodes only the bytes from logStart on; the int casts assume the log stays under 2
            // GB.
            string added = System.Text.Encoding.UTF8.GetString(all, (int)logStart, all.Length - (int)logStart);
            logStart = all.Length;
            return added;
        }

        private static PCDataAutoBackupWS Start()
        {
            // Sql leaves DB.DBName on a test database, so the service is started from postgres and
            // must find the system database itself.
            DB.DBName = "postgres";
            PCDataAutoBackupWS service = new PCDataAutoBackupWS();
            Invoke(service, "OnStart", new object[] { new string[0] });
            return service;
        }

        private static void Invoke(PCDataAutoBackupWS service, string method, object[] args)
        {
            // A method called this way wraps its exceptions in TargetInvocationException, which
            // the failed-start check depends on.
            typeof(PCDataAutoBackupWS).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        private static void Tick(PCDataAutoBackupWS service, DateTime signalTime)
        {
            // Takes the first non-public constructor of ElapsedEventArgs and passes signalTime as
            // its argument, so the handler sees a chosen SignalTime.
            ConstructorInfo ctor = typeof(ElapsedEventArgs).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0];
            service.DBAutoBackup(null, (ElapsedEventArgs)ctor.Invoke(new object[] { signalTime }));
        }

        [Fact]
        public void StartReadsTheConfigurationAndStopLogs()
        {
            Configure("RMSSYS", true, "02:30:00");
            PCDataAutoBackupWS service = Start();
            string log = NewLog();
            Assert.Contains("数据库自动备份服务开始启动", log);
            Assert.Contains("读取数据库所在主机IP为：【" + new AppConfig().GetAppConfigValue("DBIP") + "】", log);
            Assert.Contains("获取系统库名结果：【RMSSYS】", log);
            Assert.Contains("是否存在备份配置表：【True】", log);
            Assert.Contains("备份配置规则：【True】", log);
            Assert.Contains("服务环境初始化成功", log);
            Invoke(service, "OnStop", new object[0]);
            Assert.Contains("数据库自动备份服务准备开始停止", NewLog());

            // A server that refuses the connection fails the start instead of leaving it with no timer.
            DB.DBName = "NOSUCHDB";
            // The connection to the missing database fails, and reflection surfaces the rethrown
            // error as TargetInvocationException.
            Assert.Throws<TargetInvocationException>(() => Invoke(new PCDataAutoBackupWS(), "OnStart", new object[] { new string[0] }));
            Assert.Contains("备份服务启动异常", NewLog());
        }

        /// <summary>
        /// HL7SYS with a config table is found as the system database, no system database gives an
        /// empty name, and RMSSYS without the table reports False.
        /// </summary>
        [Theory]
        [InlineData("HL7SYS", true, "获取系统库名结果：【HL7SYS】")]
        [InlineData(null, false, "获取系统库名结果：【】")]
        [InlineData("RMSSYS", false, "是否存在备份配置表：【False】")]
        public void StartWithoutRMSSYSOrItsTable(string db, bool withTable, string expected)
        {
            if (withTable)
                Configure(db, true, BackupAt.ToString("HH:mm:ss"));
            else if (db != null)
                Sql("postgres", "create database \"" + db + "\"");
            PCDataAutoBackupWS service = Start();
            string log = NewLog();
            Assert.Contains(expected, log);
            Assert.Equal(withTable, log.Contains("备份配置规则：【True】"));
            Assert.Equal(!withTable, log.Contains("未读取到数据库备份配置"));
            if (!withTable)
            {
                // Without a configuration, a tick at the backup minute must write nothing to the
                // log.
                Tick(service, BackupAt);
                Assert.Equal("", NewLog());
            }
        }

        [Fact]
        public void TickAtTheBackupMinuteDumpsRMSSYS()
        {
            // H:mm:ss drops the leading zero before 10:00 (7:07:00, for example), so an unpadded
            // hour must also match.
            Configure("RMSSYS", true, BackupAt.ToString("H:mm:ss"));
            PCDataAutoBackupWS service = Start();
            NewLog();
            // 42 seconds past the configured time still falls in the backup minute.
            Tick(service, BackupAt.AddSeconds(42));
            string[] files = Directory.GetFiles(localPath, "RMSSYS_*.bak");
            Assert.Single(files);
            string dump = File.ReadAllText(files[0]);
            // The dump holds the table's data, including the configured local path.
            Assert.Contains("COPY public.\"dbBackupConfig\"", dump);
            Assert.Contains(localPath, dump);
            string log = NewLog();
            Assert.Contains("数据库备份计划开始...", log);
            // The logged path carries a trailing separator that the configured value lacks.
            Assert.Contains("备份路径：【" + localPath + Path.DirectorySeparatorChar + "】", log);
            Assert.Contains("备份数据库【RMSSYS】结果：【True】", log);
            Assert.Contains("数据库备份计划执行结束...", log);
        }

        [Fact]
        public void TickOutsideTheRuleMakesNoBackup()
        {
            Configure("RMSSYS", false, BackupAt.ToString("HH:mm:ss"));
            PCDataAutoBackupWS service = Start();
            NewLog();
            // A tick one minute off logs nothing; at the minute, with AutoBackup false, only the
            // stopped message appears and no folder is made.
            Tick(service, BackupAt.AddMinutes(1));
            Assert.Equal("", NewLog());
            Tick(service, BackupAt);
            Assert.Contains("数据库备份计划已停止...", NewLog());
            Assert.False(Directory.Exists(localPath));

            Drop("RMSSYS");
            // 0230 is not an HH:mm:ss time, so the tick must log the exception and add to the
            // SqlError log.
            Configure("RMSSYS", true, "0230");
            service = Start();
            NewLog();
            long errors = LogLength("SqlError");
            Tick(service, BackupAt);
            Assert.Contains("备份出现异常", NewLog());
            Assert.True(LogLength("SqlError") > errors);

            DB.DBName = "postgres";
            // pg_dump fails for a missing database, so DataBaseBackup returns an empty list
            // instead of throwing.
            Assert.Empty(new B_PCDataAutoBackup().DataBaseBackup(new ArrayList { "NOSUCHDB" }, root + Path.DirectorySeparatorChar, DateTime.Now));
        }

        /// <summary>Makes a file in each folder that is 10 days old and one that is new.</summary>
        private static void OldAndNew(params string[] folders)
        {
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "old.bak"), "");
                // Ten days is longer than the one week that DeleteFileWeeks keeps, so old.bak
                // should be pruned and new.bak kept.
                File.SetLastWriteTime(Path.Combine(folder, "old.bak"), DateTime.Now.AddDays(-10));
                File.WriteAllText(Path.Combine(folder, "new.bak"), "");
            }
        }

        [Fact]
        public void NetworkStorageCopiesPrunesAndUnmaps()
        {
            string share = Path.Combine(root, "share");
            OldAndNew(localPath, Path.Combine(share, "bak"));
            Configure("RMSSYS", true, BackupAt.ToString("HH:mm:ss"), "\\\\127.0.0.1" + share.Replace('/', '\\'));
            PCDataAutoBackupWS service = Start();
            NewLog();
            Tick(service, BackupAt);
            foreach (string folder in new[] { localPath, Path.Combine(share, "bak") })
            {
                Assert.Single(Directory.GetFiles(folder, "RMSSYS_*.bak"));
                Assert.False(File.Exists(Path.Combine(folder, "old.bak")));
                Assert.True(File.Exists(Path.Combine(folder, "new.bak")));
            }
            // The U: mapping must be gone once the upload ends.
            Assert.False(File.Exists("U:") || Directory.Exists("U:"));
            string log = NewLog();
            Assert.Contains("网盘存储IP网络连接正常，可以使用...", log);
            Assert.Contains("映射网盘结果：【True】", log);
            Assert.Contains("文件上传完成", log);
            Assert.Contains("断开网络盘符结果：【True】", log);
        }

        [Fact]
        public void NetworkStorageFallsBackToVOrSkipsAnUnusableShare()
        {
            string share = Path.Combine(root, "share");
            Directory.CreateDirectory(share);
            Configure("RMSSYS", true, BackupAt.ToString("HH:mm:ss"), "\\\\127.0.0.1" + share.Replace('/', '\\'));
            PCDataAutoBackupWS service = Start();
            // A folder named U: in the working directory takes that name; the upload must still
            // reach the share, and no V: may be left behind.
            Directory.CreateDirectory("U:");
            try
            {
                Tick(service, BackupAt);
            }
            finally
            {
                Directory.Delete("U:");
            }
            Assert.Single(Directory.GetFiles(Path.Combine(share, "bak"), "RMSSYS_*.bak"));
            Assert.False(Directory.Exists("V:"));

            Drop("RMSSYS");
            // With a bare host and no share path, the host check runs but no mapping is tried, and
            // the local dump still succeeds.
            Configure("RMSSYS", true, BackupAt.ToString("HH:mm:ss"), "\\\\127.0.0.1");
            service = Start();
            NewLog();
            Tick(service, BackupAt);
            string log = NewLog();
            Assert.Contains("判断网盘存储IP在线状态准备开始...", log);
            Assert.DoesNotContain("映射网盘结果", log);
            Assert.Contains("备份数据库【RMSSYS】结果：【True】", log);
        }
    }
}
