// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Interop.Redemption")]

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The agent's _NameSpace.cs marks its interface [TypeIdentifier], as a type embedded from an interop
    /// assembly. Here it is compiled into the interop assembly itself, where that mark would make
    /// compilers referencing this assembly hide the type (CS1748). Declared in this namespace, this
    /// inert attribute is the one the file's [TypeIdentifier] names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute()
        {
        }

        public TypeIdentifierAttribute(string scope, string identifier)
        {
        }
    }
}
