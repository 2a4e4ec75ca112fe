/*
 * Declares the COM layout of a Redemption mail item. Each property's getter and setter share one
 * DispId, strings cross the boundary as BSTRs, and the object-valued members Recipients, Sender
 * and Account travel as COM interface pointers. Message text is reached through Body or HTMLBody,
 * the conversation members hold threading data as strings, and Send dispatches the message.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComImport]
    [Guid("D85047E0-7767-4D48-86B6-28BDB5728ABB")]
    [DefaultMember("Subject")]
    [TypeIdentifier]
    public interface IRDOMail : _MAPIProp
    {
        string Subject
        {
            // DispId 0 is the COM default-value slot, which matches the DefaultMember attribute
            // naming Subject on this interface.
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string Body
        {
            [DispId(11)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(11)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string ConversationIndex
        {
            [DispId(16)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(16)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string ConversationTopic
        {
            [DispId(17)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(17)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// HTMLBody has its own DispId, separate from Body, so the two text forms are read and
        /// written independently.
        /// </summary>
        string HTMLBody
        {
            [DispId(26)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(26)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// DateTime marshals as an OLE Automation DATE, which holds no time zone, so this value
        /// carries none of its own; SentOn behaves the same way.
        /// </summary>
        DateTime ReceivedTime
        {
            [DispId(41)]
            get;
            [DispId(41)]
            [param: In]
            set;
        }

        string SenderEmailAddress
        {
            [DispId(50)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(50)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool Sent
        {
            [DispId(56)]
            get;
            [DispId(56)]
            [param: In]
            set;
        }

        DateTime SentOn
        {
            [DispId(57)]
            get;
            [DispId(57)]
            [param: In]
            set;
        }

        /// <summary>
        /// Send takes no arguments and returns void, so a failure reaches the caller only as an
        /// exception translated from the COM HRESULT.
        /// </summary>
        [DispId(70)]
        void Send();

        /// <summary>
        /// Recipients is marshaled as a COM interface pointer both when read and when assigned; a
        /// missing collection would show up as null.
        /// </summary>
        RDORecipients Recipients
        {
            [DispId(77)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(77)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Sender is a settable address entry, while SenderEmailAddress above is a separate plain
        /// string.
        /// </summary>
        RDOAddressEntry Sender
        {
            [DispId(79)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(79)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Account is both readable and settable here.
        /// </summary>
        RDOAccount Account
        {
            [DispId(89)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(89)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }
}
