/*
 * Creates the WPF Application on the calling thread when none exists, keeping it alive until
 * explicit shutdown.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading;
namespace Braratec.Transfer
{
    public class Program
    {
        /// <summary>
        /// 在当前（界面）线程上建立唯一的 WPF Application：WPF 窗口的 pack URI 和公共资源由它提供
        /// </summary>
        public static void InitResource()
        {
            // WPF allows one Application per AppDomain, so repeated calls return here.
            if (System.Windows.Application.Current != null)
                return;
            var app = new App();
            app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            app.Init();
        }
    }
}
