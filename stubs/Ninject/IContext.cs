// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
namespace Ninject
{
    /// <summary>
    /// What a <c>ToMethod</c> factory is handed when it is called. The factories in this code
    /// base read nothing from it.
    /// </summary>
    public interface IContext
    {
    }

    internal sealed class ResolutionContext : IContext
    {
    }
}
