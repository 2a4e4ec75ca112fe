// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;

namespace Ninject
{
    /// <summary>
    /// Marks a property the kernel sets after construction, or the constructor it must use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = false, Inherited = true)]
    public class InjectAttribute : Attribute
    {
    }
}
