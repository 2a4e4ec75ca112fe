// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;

namespace Ninject
{
    /// <summary>
    /// One binding of a service type: how to get the object (a constant, a factory or a class to
    /// construct), whether it is shared, and the target type it is limited to.
    /// </summary>
    internal sealed class Binding
    {
        public Binding(Type service)
        {
            Service = service;
        }

        public Type Service { get; }

        /// <summary>The class to construct; the service type itself when no To… was given.</summary>
        public Type Implementation { get; set; }

        public bool HasConstant { get; set; }

        public object Constant { get; set; }

        public Func<IContext, object> Method { get; set; }

        public bool IsSingleton { get; set; }

        /// <summary>When set, the binding applies only to objects of this type (or derived ones) being built.</summary>
        public Type InjectedInto { get; set; }

        // The instance a singleton binding made, guarded by a lock on the binding itself.
        public bool HasInstance { get; set; }

        public object Instance { get; set; }

        public bool AppliesTo(Type target)
        {
            return InjectedInto == null || (target != null && InjectedInto.IsAssignableFrom(target));
        }
    }

    /// <summary>
    /// Returned by <c>Bind&lt;T&gt;()</c>: says where the object comes from.
    /// </summary>
    public sealed class BindingToSyntax<T>
    {
        private readonly Binding _binding;

        internal BindingToSyntax(Binding binding)
        {
            _binding = binding;
        }

        /// <summary>Constructs <typeparamref name="TImplementation"/> for the service.</summary>
        public BindingOptionsSyntax<T> To<TImplementation>() where TImplementation : T
        {
            return To(typeof(TImplementation));
        }

        /// <summary>Constructs <paramref name="implementation"/>, which must be a <typeparamref name="T"/>.</summary>
        public BindingOptionsSyntax<T> To(Type implementation)
        {
            if (implementation == null)
            {
                throw new ArgumentNullException(nameof(implementation));
            }
            if (!typeof(T).IsAssignableFrom(implementation))
            {
                throw new ArgumentException(string.Format("{0} is not a {1}.", implementation, typeof(T)), nameof(implementation));
            }
            _binding.Implementation = implementation;
            return new BindingOptionsSyntax<T>(_binding);
        }

        /// <summary>Constructs the service type itself.</summary>
        public BindingOptionsSyntax<T> ToSelf()
        {
            return To(typeof(T));
        }

        /// <summary>Always gives <paramref name="value"/>.</summary>
        public BindingOptionsSyntax<T> ToConstant(T value)
        {
            _binding.HasConstant = true;
            _binding.Constant = value;
            return new BindingOptionsSyntax<T>(_binding);
        }

        /// <summary>Calls <paramref name="method"/> on each request (once, in singleton scope).</summary>
        public BindingOptionsSyntax<T> ToMethod(Func<IContext, T> method)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            _binding.Method = context => method(context);
            return new BindingOptionsSyntax<T>(_binding);
        }
    }

    /// <summary>
    /// Scope and condition of a binding.
    /// </summary>
    public sealed class BindingOptionsSyntax<T>
    {
        private readonly Binding _binding;

        internal BindingOptionsSyntax(Binding binding)
        {
            _binding = binding;
        }

        /// <summary>The first object made is kept and given to every later request.</summary>
        public BindingOptionsSyntax<T> InSingletonScope()
        {
            _binding.IsSingleton = true;
            return this;
        }

        /// <summary>
        /// Limits the binding to dependencies of a <typeparamref name="TTarget"/> being built. Such a
        /// binding is preferred to an unconditional one of the same service.
        /// </summary>
        public BindingOptionsSyntax<T> WhenInjectedInto<TTarget>()
        {
            _binding.InjectedInto = typeof(TTarget);
            return this;
        }
    }
}
