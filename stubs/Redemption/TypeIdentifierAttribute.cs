// Stand-in for Redemption, the MAPI library of the host program, which cannot be had here.
using System;

namespace Redemption
{
    /// <summary>
    /// The Office library's Redemption files mark their types [TypeIdentifier], as types embedded from an interop
    /// assembly. Here they are compiled into the interop assembly itself, where that mark would
    /// make compilers referencing this assembly hide them (CS1748). Declared in this namespace,
    /// this inert attribute is the one the files' [TypeIdentifier] names.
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
