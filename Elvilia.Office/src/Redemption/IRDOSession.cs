/*
 * Exposes a Redemption session. Logon opens it and LoggedOn reports whether that has happened;
 * GetDefaultFolder, Accounts and CurrentUser reach mailbox content and the signed-in address
 * entry, while the Exchange members and Offline describe or change the connection.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [Guid("E54C5168-AA8C-405F-9C14-A4037302BD9D")]
    [TypeIdentifier]
    public interface IRDOSession
    {
        bool LoggedOn
        {
            [DispId(2)]
            get;
        }

        /// <summary>
        /// All six parameters are optional VARIANTs, so a caller may pass only some of them;
        /// omitted ones reach COM as missing values.
        /// </summary>
        [DispId(4)]
        void Logon([In][Optional][MarshalAs(UnmanagedType.Struct)] object ProfileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Password, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ShowDialog, [In][Optional][MarshalAs(UnmanagedType.Struct)] object NewSession, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ParentWindowHandle, [In][Optional][MarshalAs(UnmanagedType.Struct)] object NoMail);

        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOFolder GetDefaultFolder([In] rdoDefaultFolders FolderType);

        RDOAddressEntry CurrentUser
        {
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        RDOAccounts Accounts
        {
            [DispId(19)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Read-only, returned as rdoExchangeConnectionMode, whose values run from olNoExchange at
        /// 0 to olOnline at 800.
        /// </summary>
        rdoExchangeConnectionMode ExchangeConnectionMode
        {
            [DispId(1610743834)]
            get;
        }

        /// <summary>
        /// Offline is the only connection-related member here with a setter.
        /// </summary>
        bool Offline
        {
            [DispId(1610743859)]
            get;
            [DispId(1610743859)]
            [param: In]
            set;
        }

        RDOExchangeConnectionProperties ExchangeConnectionProperties
        {
            [DispId(1610743868)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
