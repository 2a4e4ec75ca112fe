// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;

namespace Ninject.Modules
{
    /// <summary>
    /// Base of the code base's modules: <see cref="Load"/> declares bindings with <see cref="Bind{T}"/>.
    /// </summary>
    public abstract class NinjectModule : INinjectModule
    {
        /// <summary>The kernel the module was loaded into; set before <see cref="Load"/> runs.</summary>
        public IKernel Kernel { get; private set; }

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            if (!(kernel is StandardKernel))
            {
                throw new ArgumentException("A module can only be loaded into a StandardKernel.", nameof(kernel));
            }
            if (Kernel != null)
            {
                throw new InvalidOperationException(GetType().Name + " is loaded already.");
            }
            Kernel = kernel;
            Load();
        }

        /// <summary>Adds a binding of <typeparamref name="T"/> to the kernel.</summary>
        protected BindingToSyntax<T> Bind<T>()
        {
            if (Kernel == null)
            {
                throw new InvalidOperationException("Bind can only be called while the module is being loaded into a kernel.");
            }
            var binding = new Binding(typeof(T));
            ((StandardKernel)Kernel).AddBinding(binding);
            return new BindingToSyntax<T>(binding);
        }
    }
}
