/*
 * Runs as the x86 CEF helper process. It sets up a daily NLog file log, loads the native CEF
 * libraries from an x86 folder next to the assembly, and passes control to
 * CefRuntime.ExecuteProcess. When CEF reports a sub-process exit code, it returns. Otherwise it
 * runs a formless WinForms message loop.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using Xilium.CefGlue;
using System.IO;
using NLog;
using NLog.Config;

namespace DalriFen {

	/// <summary>
	/// Cef subprocess here for x32 chromium browser
	/// </summary>
	static class Program {
		static NLog.Logger _logger;
		static NLog.Logger Logger {
			get {
				return _logger ?? (_logger = NLog.LogManager.GetLogger("ywcef"));
			}
		}

		[STAThread]
		static void Main() {
			ConfigureNlog();
			try {
				Logger.Info("Starting x86 chromium subprocess");
				// CodeBase is a file URI, so it is turned into a local path first. For example,
				// C:\app\DalriFen.exe becomes C:\app\x86.
				string assemblyCodeBase = Assembly.GetExecutingAssembly().CodeBase;
				string localPath = new Uri(assemblyCodeBase).LocalPath;
				string cefFolder = Path.Combine(Path.GetDirectoryName(localPath), "x86");

				Logger.Info("Loading x86 CEF libraries");
				CefRuntime.Load(cefFolder);
				// A return of -1 means this is the browser process. Any other value is the exit
				// code from CEF running this as a sub-process.
				var exitCode = CefRuntime.ExecuteProcess(new CefMainArgs(new string[] { }), null);
				if (exitCode!=-1) {
					Logger.Warn("CefRuntime.ExecuteProcess returned exitCode=" + exitCode);
					Application.Exit();
					return;
				}

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				// With no form passed in, the loop runs until Application.Exit is called.
				Application.Run();
			} catch (Exception e) {
				// Failures are only logged, and Main then returns normally.
				Logger.Error(e);
			}
		}

		static private void ConfigureNlog() {
			LoggingConfiguration config = new LoggingConfiguration();
			NLog.Targets.FileTarget fileTarget = new NLog.Targets.FileTarget();
			config.AddTarget("file", fileTarget);
			// ${shortdate} starts a new log file each day.
			fileTarget.FileName = "${specialfolder:folder=ApplicationData}/Elvilia/Elvilia for Outlook 2.0/${shortdate}_ywcef.log";
			fileTarget.Layout = "${longdate}|${level:uppercase=true}|${message}";
			// The "*" rule sends Debug and higher from every logger to the file.
			config.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, fileTarget));
			LogManager.Configuration = config;
		}
	}
}
