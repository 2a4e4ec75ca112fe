// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using Ninject.Modules;

namespace Ninject
{
    /// <summary>
    /// The kernel the add-in builds: a <see cref="StandardKernel"/> created with settings.
    /// </summary>
    public class NinjectKernel : StandardKernel
    {
        public NinjectKernel(NinjectSettings settings, params INinjectModule[] modules)
            : base(settings, modules)
        {
        }
    }
}
