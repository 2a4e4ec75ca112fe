/*
 * Adds an SMTP address and a POP3 server name to the base IRDOAccount interface, both as
 * read-write BSTR properties with their own DispIds.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [Guid("EA7B67A0-E213-49BD-9369-3E9970245286")]
    [TypeIdentifier]
    public interface IRDOPOP3Account : IRDOAccount
    {
        /// <summary>
        /// Settable here, unlike the read-only SMTPAddress on IRDORecipient.
        /// </summary>
        string SMTPAddress
        {
            [DispId(1005)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1005)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string POP3_Server
        {
            [DispId(1010)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1010)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
