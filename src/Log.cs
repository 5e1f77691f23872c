/*
 * Appends timestamped text to one file per log type and day, in the Log folder under the
 * application base directory. A single shared instance from GetIns serves every caller. Both
 * public writers format their text and pass it to Write. Write holds a lock so that concurrent
 * writers do not interleave or collide on the file.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace DBAutoBackupWS
{
    /// <summary>
    /// 日志：程序目录下 Log 文件夹中，每种类型每天一个文件
    /// </summary>
    public class Log
    {
        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogType
        {
            /// <summary>
            /// 系统运行日志
            /// </summary>
            System,
            /// <summary>
            /// 异常日志
            /// </summary>
            SqlError
        }

        /// <summary>
        /// 唯一实例
        /// </summary>
        private static readonly Log ins = new Log();

        /// <summary>
        /// 写文件锁，计时器线程也会写日志
        /// </summary>
        private readonly object writeLock = new object();

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Log GetIns()
        {
            return ins;
        }

        /// <summary>
        /// 逐行写入日志，每行带时间
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="type"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteReadmeLog(ArrayList lines, LogType type)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object line in lines)
            {
                // DateTime.Now is read for each line, so lines from one call can carry different
                // seconds.
                sb.AppendLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, line));
            }
            Write(sb.ToString(), type);
        }

        /// <summary>
        /// 写入异常信息及堆栈
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="type"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteErrorLog(Exception ex, LogType type)
        {
            // The message and the stack trace each end with a newline, so the next entry starts on
            // a fresh line.
            Write(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}{3}{2}", DateTime.Now, ex.Message, Environment.NewLine, ex.StackTrace), type);
        }

        /// <summary>
        /// 追加到该类型当天的日志文件
        /// </summary>
        /// <param name="text"></param>
        /// <param name="type"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Write(string text, LogType type)
        {
            lock (writeLock)
            {
                // The folder is checked, and created if needed, on every write rather than once at
                // startup.
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                FilesOperation.CreateDirectory(dir);
                // The enum name and the day form the file name: LogType.SqlError gives SqlError_,
                // then yyyyMMdd, then .log, so each new day starts a new file.
                File.AppendAllText(Path.Combine(dir, string.Format("{0}_{1:yyyyMMdd}.log", type, DateTime.Now)), text, Encoding.UTF8);
            }
        }
    }
}
