// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using Ninject.Parameters;

namespace Ninject
{
    /// <summary>
    /// Builds objects from the bindings of the modules it was given.
    /// </summary>
    public interface IKernel
    {
        /// <summary>
        /// Resolves <typeparamref name="T"/>: through its binding if one applies, otherwise by
        /// creating the concrete class itself. The arguments feed the parameters of that name in
        /// the constructor of the object asked for (not in those of its dependencies).
        /// </summary>
        T Get<T>(params ConstructorArgument[] arguments);
    }
}
