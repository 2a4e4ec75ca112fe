/*
 * Recipient collection that can be walked with foreach, resolved as a whole, or filled from an
 * array in one call.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [Guid("F17B2E04-2E64-4A50-86A3-BEC908D58097")]
    [TypeIdentifier]
    [DefaultMember("_Item")]
    public interface IRDORecipients : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM new-enumerator slot; the custom marshaler turns the
        /// returned enumerator into a .NET IEnumerator, and new hides IEnumerable's version.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        [DispId(5)]
        bool ResolveAll([In][Optional][MarshalAs(UnmanagedType.Struct)] object ShowDialog, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ParentWndHandle);

        /// <summary>
        /// Values is passed by reference as an Array, marshaled as a SAFEARRAY.
        /// </summary>
        [DispId(1610743825)]
        void AddMultiple([In] ref Array Values, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);
    }
}
