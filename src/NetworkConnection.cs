using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DBAutoBackupWS
{
    /// <summary>
    /// 网络盘符映射（Windows mpr.dll）
    /// </summary>
    public class NetworkConnection
    {
        /// <summary>
        /// 网络资源描述（NETRESOURCEA）
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NETRESOURCE
        {
            /// <summary>
            /// 范围
            /// </summary>
            public int dwScope;
            /// <summary>
            /// 资源类型
            /// </summary>
            public int dwType;
            /// <summary>
            /// 显示类型
            /// </summary>
            public int dwDisplayType;
            /// <summary>
            /// 用途
            /// </summary>
            public int dwUsage;
            /// <summary>
            /// 本地盘符
            /// </summary>
            public string lpLocalName;
            /// <summary>
            /// 远程路径
            /// </summary>
            public string lpRemoteName;
            /// <summary>
            /// 备注
            /// </summary>
            public string lpComment;
            /// <summary>
            /// 提供者
            /// </summary>
            public string lpProvider;
        }

        /// <summary>
        /// 磁盘资源
        /// </summary>
        private const int RESOURCETYPE_DISK = 1;

        /// <summary>
        /// 盘符已被占用
        /// </summary>
        private const int ERROR_ALREADY_ASSIGNED = 85;

        /// <summary>
        /// 建立网络连接
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Ansi)]
        private static extern int WNetAddConnection2A(ref NETRESOURCE netResource, string password, string username, int flags);

        /// <summary>
        /// 断开网络连接
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Ansi)]
        private static extern int WNetCancelConnection2A(string name, int flags, bool force);

        /// <summary>
        /// 将远程路径映射为本地盘符
        /// </summary>
        /// <param name="localName">如 U:</param>
        /// <param name="remotePath">如 \\host\share</param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns>映射结果说明</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CreateDrive(string localName, string remotePath, string userName, string pwd)
        {
            NETRESOURCE netResource = new NETRESOURCE();
            netResource.dwType = RESOURCETYPE_DISK;
            netResource.lpLocalName = localName;
            netResource.lpRemoteName = remotePath;
            return GetResultText(WNetAddConnection2A(ref netResource, pwd, userName, 0));
        }

        /// <summary>
        /// 强制断开盘符映射
        /// </summary>
        /// <param name="localName"></param>
        /// <returns>断开结果说明</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DisconnectDrive(string localName)
        {
            return GetResultText(WNetCancelConnection2A(localName, 0, true));
        }

        /// <summary>
        /// 将返回码转为调用方比较的文字
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetResultText(int code)
        {
            if (code == 0)
                return "映射成功";
            if (code == ERROR_ALREADY_ASSIGNED)
                return "此盘符已被占用...";
            return string.Format("映射失败，错误码：{0}", code);
        }
    }
}
