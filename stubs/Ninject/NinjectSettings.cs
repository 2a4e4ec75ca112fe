// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
namespace Ninject
{
    /// <summary>
    /// Options of a kernel.
    /// </summary>
    public class NinjectSettings
    {
        /// <summary>
        /// When set, a dependency that no binding provides and that cannot be created is injected
        /// as null (left unset for an [Inject] property) instead of failing the activation. A
        /// request made to the kernel itself still throws.
        /// </summary>
        public bool AllowNullInjection { get; set; }
    }
}
