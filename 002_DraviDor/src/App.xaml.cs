using System.Threading;
using System.Windows;
using DraviDor.Model;
using LanvoNor;

namespace DraviDor
{
    /// <summary>
    /// The program's start. The app lifetime token ends when the application exits.
    /// </summary>
    public partial class App : Application
    {
        private readonly CancellationTokenSource appLifetime = new CancellationTokenSource();
        // Kept for the life of the app, because it holds the named mutex that marks this instance
        // as the running one.
        private SingleInstanceMonitor singleInstanceMonitor;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            singleInstanceMonitor = new SingleInstanceMonitor(ApplicationConstants.SingleInstanceMutexId);
            // A second start leaves the running instance alone and ends at once.
            if (singleInstanceMonitor.IsAlreadyRunning)
            {
                Shutdown();
                return;
            }

            AppCore.Init(appLifetime.Token, new CommandLineOptions(e.Args));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            appLifetime.Cancel();
            base.OnExit(e);
        }
    }
}
