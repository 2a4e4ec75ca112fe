// Stand-in for Outlook as the add-in's host (a host program, not rebuilt): it does Outlook's part and no
// more. It creates the Outlook stand-in with the user's account, creates the real ElviliaAddinModule and
// raises the loader's start-up events, then reads commands from its input as a user acts in Outlook and
// prints what the add-in did. Its main thread runs the dispatcher the add-in binds at start-up (as
// Outlook's UI thread does); the input is read on another thread and handed to it.
//
//   mono OUTLOOK.exe [you@example.test]      (`help` lists the commands)
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Elvilia.Stubs.OutlookHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Under Mono the first use of data protection makes the user's key, and two of the add-in's
            // threads doing so at once can each make a different one (the settings it saved then do not
            // open in the agent); on Windows the user has the key already. It is made here, once.
            System.Security.Cryptography.ProtectedData.Protect(new byte[1], null, System.Security.Cryptography.DataProtectionScope.CurrentUser);

            var dispatcher = Dispatcher.CurrentDispatcher;
            var host = new Host(args.Length > 0 ? args[0] : "user@example.test", Console.Out);
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(host.Start));

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var command = line;
                    var done = new ManualResetEventSlim();
                    var go = true;
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { go = host.Run(command); done.Set(); }));
                    done.Wait();
                    if (!go)
                        break;
                }
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    host.Quit();
                    dispatcher.InvokeShutdown();
                }));
            }) { IsBackground = true }.Start();

            // Windows Forms messages (the add-in's forms and controls) are pumped between commands.
            using (new System.Threading.Timer(_ => dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Application.DoEvents)), null, 0, 50))
            {
                Dispatcher.Run();
            }
            return 0;
        }
    }
}
