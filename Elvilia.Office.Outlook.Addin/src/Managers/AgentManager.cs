using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ninject;
using NLog;
using PelvaBex;
using Elvilia.Data.Settings;
using Elvilia.Helpers;

namespace Elvilia.Office.Outlook.Addin.Managers
{
    /// <summary>
    /// Handles the spinup and teardown of the PelvaBex
    /// </summary>
    public class AgentManager
    {
        /// <summary>
        /// A delegate for starting the agent. primarily exists for testing purposes
        /// </summary>
        private readonly Action _startAgent;

        /// <summary>
        /// A delegate for stopping the agent. primarily exists for testing purposes
        /// </summary>
        private readonly Action _stopAgent;
        
        /// <summary>
        /// Logger instance to use.
        /// </summary>
        static NLog.Logger _logger;

        /// <summary>
        /// Logger
        /// </summary>
        static NLog.Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// The ProcessMonitor used to monitor the agent process.
        /// </summary>
        [Inject]
        public ProcessMonitor Monitor { get; set; }

        /// <summary>
        /// SettingsManager instance. Used to determine when the agent is allowed to launch.
        /// </summary>
        [Inject]
        public SettingsManager SettingsManager { get; set; }

        /// <summary>
        /// ctor for AgentManager
        /// </summary>
        public AgentManager() : this(null, null)
        {
        }

        /// <summary>
        /// ctor for AgentManager
        /// </summary>
        /// <param name="startAgent">delegate for unit tests</param>
        /// <param name="stopAgent">delegate for unit tests</param>
        public AgentManager(Action startAgent, Action stopAgent)
        {
            // Null delegates fall back to the real process start and kill.
            _startAgent = startAgent ?? StartAgentProcess;
            _stopAgent = stopAgent ?? KillAgentProcess;
        }

        /// <summary>
        /// Start the agent.
        /// </summary>
        public void StartAgent()
        {
            try
            {
                Logger.Info("Starting agent");
                _startAgent();
                // Subscribed after the first start, so the monitor restarts the agent whenever it
                // closes.
                Monitor.ProcessClosed += Monitor_ProcessClosed;
                Monitor.Start();
            }
            catch (Exception e)
            {
                Logger.Error("Error starting agent", e);
            }
        }

        /// <summary>
        /// Kill the agent.
        /// </summary>
        public void StopAgent()
        {
            try
            {
                Logger.Info("Killing agent");
                // The monitor is stopped and unsubscribed before the kill so that closing the
                // agent does not trigger a restart.
                Monitor.Stop();
                Monitor.ProcessClosed -= Monitor_ProcessClosed;
                _stopAgent();
            }
            catch (Exception e)
            {
                Logger.Error("Error killing agent", e);
            }
        }

        /// <summary>
        /// Kill the agent process
        /// </summary>
        private void KillAgentProcess()
        {
            // Only the first process with the agent name is killed; any others keep running.
            var existingProcess = Process.GetProcessesByName(Monitor.ProcessName).FirstOrDefault();

            if (existingProcess != null)
            {
                // Killing the same process allows us to migrate from a x32 agent to a x64 agent.
                existingProcess.Kill();
            }
        }

        /// <summary>
        /// Start the agent process
        /// </summary>
        private void StartAgentProcess()
        {
            var agentPath = Path.Combine(AssemblyHelpers.ExecutingAssemblyDirectory(), Monitor.ProcessName + ".exe");

            var startInfo = new ProcessStartInfo
            {
                FileName = agentPath,
                UseShellExecute = false
            };

            // The window is hidden except in debug builds; with UseShellExecute false, only
            // CreateNoWindow keeps the console window from appearing.
            if (!SettingsManager.IsDebug)
            {
                startInfo.CreateNoWindow = true;
            }

            // Only the handle is released; the monitor watches the agent by its name.
            Process.Start(startInfo).Dispose();
        }

        /// <summary>
        /// Handler for ProcessMonitor process closed events.
        /// Restarts the PelvaBex process.
        /// </summary>
        private void Monitor_ProcessClosed(object sender, EventArgs e)
        {
            try
            {
                _startAgent();
            }
            catch (Exception exception)
            {
                Logger.Error("Error starting agent", exception);
            }
        }
    }
}
