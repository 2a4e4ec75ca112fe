/*
 * Declares a minimal embedded COM interface for Outlook's Namespace, exposing only MAPIOBJECT as
 * IUnknown.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _NameSpace
    {
        object MAPIOBJECT { [DispId(0xf100)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
    }
}
