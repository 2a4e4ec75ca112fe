/*
 * Describes a message store: its kind, display name, IPM root folder and default folders.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [Guid("1EDC0526-2A75-4DBC-B532-B3402B699B1B")]
    [TypeIdentifier]
    public interface IRDOStore : _MAPIProp
    {
        /// <summary>
        /// Read-only and typed as TxStoreKind.
        /// </summary>
        TxStoreKind StoreKind
        {
            [DispId(101)]
            get;
        }

        RDOFolder IPMRootFolder
        {
            [DispId(104)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Same signature as the session's GetDefaultFolder, but declared on the store interface
        /// with its own DispId 105, distinct from the session's DispId 7.
        /// </summary>
        [DispId(105)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOFolder GetDefaultFolder([In] rdoDefaultFolders FolderType);

        string Name
        {
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(10)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
