/*
 * An exception whose Message is exactly the string passed to the constructor. It reports a failed
 * add-in uninstall to the user.
 */
using System;

namespace meltebex.Vsto
{
    public class UninstallException : Exception
    {
        private readonly string _message;

        public override string Message
        {
            get { return _message; }
        }

        public UninstallException(string message)
        {
            _message = message;
        }
    }
}
