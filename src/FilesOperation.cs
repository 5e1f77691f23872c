/*
 * Creates a directory on demand; Log.Write calls it before each append.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace DBAutoBackupWS
{
    /// <summary>
    /// 文件及目录操作
    /// </summary>
    public static class FilesOperation
    {
        /// <summary>
        /// 目录不存在时创建之
        /// </summary>
        /// <param name="path"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateDirectory(string path)
        {
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
