// Stand-in for Office's shared interop assembly (Microsoft.Office.Core): the host program cannot
// be had here. The command bars of a window, through which code runs a built-in command by its
// idMso as if the user had clicked it.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public interface CommandBars
    {
        /// <summary>Runs the built-in command; a command the window does not have throws.</summary>
        void ExecuteMso(string idMso);
    }

    /// <summary>
    /// The window that owns the bars hands in what its commands do: a handler that runs the command
    /// with that idMso and returns false when the window has no such command.
    /// </summary>
    public class CommandBarsClass : CommandBars
    {
        private readonly Func<string, bool> _execute;

        public CommandBarsClass(Func<string, bool> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public void ExecuteMso(string idMso)
        {
            if (!_execute(idMso))
                throw new COMException("The command \"" + idMso + "\" is not available in this window.");
        }
    }
}
