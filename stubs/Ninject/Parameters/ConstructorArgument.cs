// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
namespace Ninject.Parameters
{
    /// <summary>
    /// A value for the constructor parameter of the given name, passed to <c>IKernel.Get</c>.
    /// </summary>
    public class ConstructorArgument
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; }

        internal object Value { get; }
    }
}
