/*
 * Entry point that hands a single PCDataAutoBackupWS instance to ServiceBase.Run, which blocks
 * while the service control manager calls OnStart and OnStop.
 */
using System.Runtime.CompilerServices;

namespace DBAutoBackupWS
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[]
            { 
                new PCDataAutoBackupWS()
            };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }
    }
}
