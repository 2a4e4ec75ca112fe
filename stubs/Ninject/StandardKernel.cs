// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Extensions.Logging;
using Ninject.Modules;
using Ninject.Parameters;

namespace Ninject
{
    /// <summary>
    /// The container. A request is served by the binding that applies to it: a binding limited
    /// with WhenInjectedInto to the type being built wins over an unconditional one. Without a
    /// binding, IKernel gives the kernel itself, ILogger a logger named after the type being
    /// built, and a concrete class is constructed on the spot (a new object each time). Objects
    /// the kernel constructs get the public constructor with the most parameters it can fill
    /// (or the one marked [Inject]), then every [Inject] property set.
    /// </summary>
    public class StandardKernel : IKernel
    {
        // Deeper than this, a chain of dependencies is taken for a cycle.
        private const int MaxDepth = 100;

        private static readonly ConstructorArgument[] NoArguments = new ConstructorArgument[0];

        [ThreadStatic]
        private static int _depth;

        private readonly NinjectSettings _settings;
        private readonly List<Binding> _bindings = new List<Binding>();

        public StandardKernel(params INinjectModule[] modules)
            : this(new NinjectSettings(), modules)
        {
        }

        public StandardKernel(NinjectSettings settings, params INinjectModule[] modules)
        {
            _settings = settings ?? new NinjectSettings();
            foreach (var module in modules ?? new INinjectModule[0])
            {
                module.OnLoad(this);
            }
        }

        public T Get<T>(params ConstructorArgument[] arguments)
        {
            return (T)Resolve(typeof(T), null, arguments ?? NoArguments);
        }

        internal void AddBinding(Binding binding)
        {
            lock (_bindings)
            {
                _bindings.Add(binding);
            }
        }

        /// <summary>
        /// Gives a <paramref name="service"/> for an object of type <paramref name="target"/> being
        /// built, or for a request to the kernel itself when <paramref name="target"/> is null.
        /// </summary>
        private object Resolve(Type service, Type target, ConstructorArgument[] arguments)
        {
            if (++_depth > MaxDepth)
            {
                _depth--;
                throw new ActivationException(string.Format("Resolving {0} goes deeper than {1} levels; the dependencies are probably cyclic.", service, MaxDepth));
            }
            try
            {
                var binding = FindBinding(service, target);
                if (binding != null)
                {
                    return Activate(binding, target, arguments);
                }
                if (service == typeof(IKernel))
                {
                    return this;
                }
                if (service == typeof(ILogger))
                {
                    return new NLogLogger(target != null ? target.FullName : "Ninject");
                }
                if (IsSelfBindable(service))
                {
                    return Create(service, arguments);
                }
                if (target != null && _settings.AllowNullInjection)
                {
                    return null;
                }
                throw new ActivationException(string.Format("No binding of {0} applies{1}, and it is not a class the kernel can create.", service, Into(target)));
            }
            finally
            {
                _depth--;
            }
        }

        private bool CanResolve(Type service, Type target)
        {
            return FindBinding(service, target) != null || service == typeof(IKernel) || service == typeof(ILogger) || IsSelfBindable(service);
        }

        private Binding FindBinding(Type service, Type target)
        {
            List<Binding> applicable;
            lock (_bindings)
            {
                applicable = _bindings.Where(b => b.Service == service && b.AppliesTo(target)).ToList();
            }
            var conditional = applicable.Where(b => b.InjectedInto != null).ToList();
            var chosen = conditional.Count > 0 ? conditional : applicable;
            if (chosen.Count > 1)
            {
                throw new ActivationException(string.Format("{0} bindings of {1} apply{2}.", chosen.Count, service, Into(target)));
            }
            return chosen.FirstOrDefault();
        }

        private object Activate(Binding binding, Type target, ConstructorArgument[] arguments)
        {
            if (!binding.IsSingleton)
            {
                return Produce(binding, arguments);
            }
            lock (binding)
            {
                if (!binding.HasInstance)
                {
                    binding.Instance = Produce(binding, arguments);
                    binding.HasInstance = true;
                }
                return binding.Instance;
            }
        }

        private object Produce(Binding binding, ConstructorArgument[] arguments)
        {
            if (binding.HasConstant)
            {
                return binding.Constant;
            }
            if (binding.Method != null)
            {
                return binding.Method(new ResolutionContext());
            }
            return Create(binding.Implementation ?? binding.Service, arguments);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.IsArray && !type.ContainsGenericParameters
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructors().Length > 0;
        }

        private object Create(Type type, ConstructorArgument[] arguments)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new ActivationException(string.Format("{0} is abstract or an interface and has no binding to a class.", type));
            }
            var constructor = SelectConstructor(type, arguments);
            var values = constructor.GetParameters()
                .Select(p =>
                {
                    var argument = arguments.FirstOrDefault(a => a.Name == p.Name);
                    return argument != null ? argument.Value : Resolve(p.ParameterType, type, NoArguments);
                })
                .ToArray();
            var instance = Invoke(() => constructor.Invoke(values));
            InjectProperties(instance, type);
            return instance;
        }

        private ConstructorInfo SelectConstructor(Type type, ConstructorArgument[] arguments)
        {
            var constructors = type.GetConstructors();
            if (constructors.Length == 0)
            {
                throw new ActivationException(string.Format("{0} has no public constructor.", type));
            }
            var marked = constructors.Where(c => c.IsDefined(typeof(InjectAttribute), false)).ToList();
            if (marked.Count > 1)
            {
                throw new ActivationException(string.Format("{0} has more than one constructor marked [Inject].", type));
            }
            if (marked.Count == 1)
            {
                return marked[0];
            }
            var ordered = constructors.OrderByDescending(c => c.GetParameters().Length).ToList();
            var usable = ordered.FirstOrDefault(c => c.GetParameters()
                .All(p => arguments.Any(a => a.Name == p.Name) || CanResolve(p.ParameterType, type)));
            if (usable != null)
            {
                return usable;
            }
            if (_settings.AllowNullInjection)
            {
                // The unresolvable parameters receive null (a value type its default).
                return ordered[0];
            }
            var missing = ordered[0].GetParameters()
                .First(p => !arguments.Any(a => a.Name == p.Name) && !CanResolve(p.ParameterType, type));
            throw new ActivationException(string.Format("No constructor of {0} can be filled: no binding of {1} applies to parameter '{2}'.", type, missing.ParameterType, missing.Name));
        }

        private void InjectProperties(object instance, Type type)
        {
            // Walks the declaring types so private setters of base classes are found too; an
            // overridden property is set once.
            var done = new HashSet<MethodInfo>();
            for (var declaring = type; declaring != null && declaring != typeof(object); declaring = declaring.BaseType)
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var property in declaring.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length > 0 || !Attribute.IsDefined(property, typeof(InjectAttribute), true))
                    {
                        continue;
                    }
                    var setter = property.GetSetMethod(true);
                    if (setter == null)
                    {
                        throw new ActivationException(string.Format("{0}.{1} is marked [Inject] but has no setter.", declaring, property.Name));
                    }
                    if (!done.Add(setter.GetBaseDefinition()))
                    {
                        continue;
                    }
                    var value = Resolve(property.PropertyType, type, NoArguments);
                    // Null comes only with AllowNullInjection; the property keeps what the constructor left.
                    if (value != null)
                    {
                        Invoke(() => setter.Invoke(instance, new[] { value }));
                    }
                }
            }
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The caller sees the exception the constructor or setter threw.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static string Into(Type target)
        {
            return target == null ? "" : " to " + target;
        }
    }
}
