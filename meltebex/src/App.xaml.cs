/*
 * Runs a setup bootstrapper whose behaviour depends on the first command-line argument, lowered
 * before comparison. With no argument, it waits until no OUTLOOK process is running and runs the
 * pre-install cleanup. If the cleanup reports success, it relaunches its own executable with
 * "installmsi"; the "msi" argument relaunches at once. The "installmsi" instance shows MainWindow
 * and waits on a worker task for an installer process, then sends the window to a success or error
 * page through the dispatcher. Every mode except "installmsi" shuts down right after startup, so
 * only the monitoring instance keeps running until it is closed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;

namespace meltebex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string SuccessUrl = "http://www.vendor.example/outlook/thanks?utm_source=outlook&utm_medium=app&install_type=installmsi";

        /// <summary>
        /// Set on first read by the Logger property, which is the only place that assigns it.
        /// </summary>
        private static Logger _logger;

        /// <summary>
        /// Used to bring the installer's main window to the front once the installer has been
        /// found.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public App()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.Info("----Starting bootstrapper----");

            int exitCode = 0;
            // Only the first argument counts. An unknown value matches no case and exits with code
            // 0.
            string mode = e.Args.Length == 0 ? "" : e.Args[0].ToLower();

            try
            {
                switch (mode)
                {
                    case "":
                        // A cancel in the prompt becomes an exception, which the catch below logs
                        // and maps to exit code -1.
                        if (!WaitForOutlookToClose())
                        {
                            throw new Exception("Installation cancelled by user.");
                        }

                        // When the cleanup returns false, no monitoring process is started and
                        // this instance exits with code 0.
                        if (Cleanup.TryPreInstallCleanup())
                        {
                            StartInstallerMonitoringProcess();
                        }
                        break;

                    case "msi":
                        StartInstallerMonitoringProcess();
                        break;

                    case "installmsi":
                        MonitorInstaller();
                        break;

                    // Opens the success page with the shell's default handler and then exits.
                    case "successmsi":
                        Process.Start(SuccessUrl);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while running bootstrapper", ex);
                exitCode = -1;
            }

            // The installmsi instance must stay alive, because its window and worker task end the
            // application later through the #close handler or MonitorInstaller's failure path.
            if (mode != "installmsi")
            {
                Shutdown(exitCode);
            }
        }

        private static bool WaitForOutlookToClose()
        {
            Logger.Info("Waiting for outlook to close");

            // The check repeats after each OK, so the prompt keeps reappearing while any OUTLOOK
            // process remains. Cancel returns false at once.
            while (Process.GetProcessesByName("OUTLOOK").Any())
            {
                MessageBoxResult result = MessageBox.Show("Please close Outlook in order to install Elvilia.", "Elvilia - Close Outlook", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        private static void StartInstallerMonitoringProcess()
        {
            Logger.Info("Starting installer monitoring process");

            // Starts a second copy of the running executable in installmsi mode without waiting,
            // so this instance can exit while the copy monitors.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Assembly.GetEntryAssembly().Location,
                    Arguments = "installmsi"
                }
            };
            process.Start();
        }

        /// <summary>
        /// Shows the installing page on the UI thread, then polls on a background task. Every
        /// window update from that task goes through Invoke, because WPF controls belong to the
        /// dispatcher thread. The outer catch covers only the setup done on the UI thread, not
        /// exceptions thrown inside the task.
        /// </summary>
        private void MonitorInstaller()
        {
            try
            {
                var window = new MainWindow();
                window.ShowInstalling();

                window.Browser.Navigated += (sender, args) =>
                {
                    // Any page reached with the fragment #close ends the application with exit
                    // code 0.
                    if (args.Uri.Fragment == "#close")
                    {
                        Shutdown(0);
                    }
                };

                Task.Factory.StartNew(() =>
                {
                    // A process counts as the installer when its name starts with "lanvora". If
                    // none appears within 5 minutes, the error page is shown.
                    Process installer = ProcessUtil.WaitForProcess(p => p.ProcessName.StartsWith("lanvora"), TimeSpan.FromMinutes(5d));
                    if (installer == null)
                    {
                        Invoke(DispatcherPriority.Render, window.ShowNotInstalled);
                        return;
                    }

                    // MainWindowHandle is zero while the process has no main window, and in that
                    // case no foreground switch is tried.
                    IntPtr handle = installer.MainWindowHandle;
                    if (handle != IntPtr.Zero)
                    {
                        SetForegroundWindow(handle);
                    }

                    // The installer counts as finished once it exits or no longer has a main
                    // window. If its exit cannot be queried, for example because access is denied,
                    // it counts as finished once its main window is gone.
                    Func<Process, bool> finished = p =>
                    {
                        try
                        {
                            return p.HasExited || p.MainWindowHandle == IntPtr.Zero;
                        }
                        catch
                        {
                            return p.MainWindowHandle == IntPtr.Zero;
                        }
                    };

                    // This returns after 30 minutes even if the predicate never held, so the
                    // outcome check below also runs on timeout.
                    ProcessUtil.WaitFor(installer, finished, TimeSpan.FromMinutes(30d));

                    try
                    {
                        installer.Refresh();
                        // A process still running after the wait, or one that exited with code 0,
                        // counts as success. Any other exit code, for example 2, shows the error
                        // page.
                        if (!installer.HasExited || installer.ExitCode == 0)
                        {
                            Process.Start(SuccessUrl);
                            Invoke(DispatcherPriority.Normal, window.ShowInstalled);
                        }
                        else
                        {
                            Invoke(DispatcherPriority.Render, window.ShowNotInstalled);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception occurred while reading the installer's exit state", ex);
                        // When the exit state cannot be read, the window shows the installed page,
                        // but the success URL is not opened in this branch.
                        Invoke(DispatcherPriority.Normal, window.ShowInstalled);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while monitoring installer", ex);
                Shutdown(-1);
            }
        }

        /// <summary>
        /// Runs the action synchronously on the application's dispatcher at the given priority,
        /// blocking the calling worker thread until it completes.
        /// </summary>
        private static void Invoke(DispatcherPriority priority, Action action)
        {
            Current.Dispatcher.Invoke(priority, action);
        }
    }
}
