using System;
using System.Security.Principal;

namespace Elvilia.Office.Outlook.Agent
{
    /// <summary>
    /// STAThread puts the agent's run on a single-threaded apartment thread.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // The agent's run result becomes the process exit code, so callers see its value
            // unchanged.
            return new Agent().Run();
        }
        
    }
}
