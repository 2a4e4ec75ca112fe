// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
namespace Ninject.Modules
{
    /// <summary>
    /// A set of bindings handed to a kernel when it is created.
    /// </summary>
    public interface INinjectModule
    {
        /// <summary>Called by the kernel the module is given to, to add the module's bindings.</summary>
        void OnLoad(IKernel kernel);
    }
}
