using System.Windows;
using System.Windows.Threading;

namespace PrinterManager.Service
{
    /// <summary>
    /// Static class defining finished application management
    /// </summary>
    public static class C_FinAppGest
    {

        /// <summary>
        /// Application closure and only application
        /// </summary>
        public static void NotifieFinAppli()
        {
            // Queued on the UI dispatcher, so the shutdown is safe to request from any thread.
            Application.Current.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }
    }
}
