/*
 * Describes one recipient of a Redemption message: display Name, Address, recipient Type, the
 * resolved AddressEntry and an SMTPAddress.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [TypeIdentifier]
    [Guid("6E4D07F9-3E3F-4469-9181-6E09593A03D2")]
    public interface IRDORecipient
    {
        /// <summary>
        /// Getter only, so the address entry can be read but not replaced through this interface.
        /// </summary>
        RDOAddressEntry AddressEntry
        {
            [DispId(121)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Type is a plain int rather than an enum, so callers compare it against numeric
        /// recipient-type values themselves.
        /// </summary>
        int Type
        {
            [DispId(3093)]
            get;
            [DispId(3093)]
            [param: In]
            set;
        }

        string Name
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(7)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string Address
        {
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(8)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Read-only, unlike Name and Address above.
        /// </summary>
        string SMTPAddress
        {
            [DispId(1610743835)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
