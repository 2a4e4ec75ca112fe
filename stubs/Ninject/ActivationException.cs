// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;

namespace Ninject
{
    /// <summary>
    /// Thrown when the kernel cannot provide or build an object.
    /// </summary>
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}
