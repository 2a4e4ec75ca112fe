// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// Attachments of an item: files copied into memory when added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Attachments
    {
        int Count { get; }

        /// <summary>Attaches a copy of the file at the path Source (by value); Position is not kept.</summary>
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
    }

    /// <summary>Nothing on an attachment is called; AttachmentClass carries what it holds.</summary>
    public interface Attachment
    {
    }

    public class AttachmentsClass : Attachments, IEnumerable<AttachmentClass>
    {
        private readonly List<AttachmentClass> _attachments = new List<AttachmentClass>();

        internal AttachmentsClass()
        {
        }

        public int Count
        {
            get { lock (_attachments) return _attachments.Count; }
        }

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            if (!(Source is string path))
                throw new ArgumentException("Only files can be attached here.", nameof(Source));
            if (Type != null && !(Type is Missing) && Convert.ToInt32(Type) != (int)OlAttachmentType.olByValue)
                throw new ArgumentException("Only attachments by value are kept here.", nameof(Type));

            var fileName = Path.GetFileName(path);
            var attachment = new AttachmentClass(fileName, DisplayName as string ?? fileName, File.ReadAllBytes(path));
            lock (_attachments) _attachments.Add(attachment);
            return attachment;
        }

        public IEnumerator<AttachmentClass> GetEnumerator()
        {
            lock (_attachments) return ((IEnumerable<AttachmentClass>)_attachments.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class AttachmentClass : Attachment
    {
        internal AttachmentClass(string fileName, string displayName, byte[] content)
        {
            FileName = fileName;
            DisplayName = displayName;
            Content = content;
        }

        public string FileName { get; }

        public string DisplayName { get; }

        public byte[] Content { get; }
    }
}
